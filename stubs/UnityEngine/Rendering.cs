// Stand-in of the Unity engine for this project: textures, materials, property blocks, meshes,
// renderers and cloth. Nothing is drawn; every value set is kept and readable. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Texture : Object { }

    public class Texture2D : Texture
    {
        private readonly int m_iWidth;
        private readonly int m_iHeight;
        private readonly Color[] m_arPixels;

        public Texture2D(int width, int height)
        {
            m_iWidth = width;
            m_iHeight = height;
            m_arPixels = new Color[width * height];
        }

        public int width => m_iWidth;
        public int height => m_iHeight;

        public void SetPixel(int x, int y, Color color) => m_arPixels[y * m_iWidth + x] = color;

        /// <summary>Coordinates outside the texture are clamped to its edge.</summary>
        public Color GetPixel(int x, int y) => m_arPixels[Mathf.Clamp(y, 0, m_iHeight - 1) * m_iWidth + Mathf.Clamp(x, 0, m_iWidth - 1)];
    }

    public class Sprite : Object { }

    public class Mesh : Object { }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_dictPropertyIds = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            lock (s_dictPropertyIds)
            {
                if (!s_dictPropertyIds.TryGetValue(name, out int iId)) s_dictPropertyIds[name] = iId = s_dictPropertyIds.Count + 1;
                return iId;
            }
        }

        /// <summary>
        /// Any name yields a new Shader here, while Unity's Shader.Find returns null for a shader
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> m_dictTextures = new Dictionary<string, Texture>();
        private readonly HashSet<string> m_hsKeywords = new HashSet<string>();

        public Shader shader { get; }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : string.Empty;
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_dictTextures = new Dictionary<string, Texture>(source.m_dictTextures);
            m_hsKeywords = new HashSet<string>(source.m_hsKeywords);
        }

        public void SetTexture(string name, Texture value) => m_dictTextures[name] = value;
        public Texture GetTexture(string name) => m_dictTextures.TryGetValue(name, out Texture texture) ? texture : null;
        public void EnableKeyword(string keyword) => m_hsKeywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_hsKeywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_hsKeywords.Contains(keyword);
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> m_dictValues = new Dictionary<int, object>();

        public void SetColor(int nameID, Color value) => m_dictValues[nameID] = value;
        public void SetInt(int nameID, int value) => m_dictValues[nameID] = value;
        public void SetTexture(int nameID, Texture value) => m_dictValues[nameID] = value;

        public Color GetColor(int nameID) => m_dictValues.TryGetValue(nameID, out object value) && value is Color color ? color : default;
        public int GetInt(int nameID) => m_dictValues.TryGetValue(nameID, out object value) && value is int iValue ? iValue : 0;
        public Texture GetTexture(int nameID) => m_dictValues.TryGetValue(nameID, out object value) ? value as Texture : null;

        internal void CopyFrom(MaterialPropertyBlock _source)
        {
            m_dictValues.Clear();
            if (_source == null) return;
            foreach (KeyValuePair<int, object> pair in _source.m_dictValues) m_dictValues[pair.Key] = pair.Value;
        }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material[] sharedMaterials = new Material[0];
        private MaterialPropertyBlock m_propertyBlock;

        /// <summary>
        /// Both properties share one array here, unlike Unity, where reading materials gives this
        /// renderer its own instanced copies and leaves the shared assets untouched.
        /// </summary>
        public Material[] materials { get => sharedMaterials; set => sharedMaterials = value; }

        /// <summary>Keeps a copy: later changes to the block do not reach the renderer.</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_propertyBlock = new MaterialPropertyBlock();
            m_propertyBlock.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(m_propertyBlock);
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform[] bones = new Transform[0];
        public Transform rootBone;
        public Bounds localBounds;
        public bool updateWhenOffscreen;
    }

    [Serializable]
    public struct ClothSkinningCoefficient
    {
        public float maxDistance;
        public float collisionSphereDistance;
    }

    public class Cloth : Component
    {
        public bool enabled = true;
        public float stretchingStiffness = 1f;
        public float bendingStiffness;
        public bool useTethers = true;
        public bool useGravity = true;
        public float damping;
        public Vector3 externalAcceleration;
        public Vector3 randomAcceleration;
        public float worldVelocityScale = 0.5f;
        public float worldAccelerationScale = 1f;
        public float friction = 0.5f;
        public float collisionMassScale;
        public bool enableContinuousCollision = true;
        public float useVirtualParticles = 1f;
        public float clothSolverFrequency = 120f;
        public float sleepThreshold = 0.1f;
        public ClothSkinningCoefficient[] coefficients = new ClothSkinningCoefficient[0];
        public CapsuleCollider[] capsuleColliders = new CapsuleCollider[0];
        [SerializeField] private List<uint> m_liSelfAndInterCollisionIndices = new List<uint>();
        [SerializeField] private List<Vector3> m_liVirtualParticleWeights = new List<Vector3>();

        public void GetSelfAndInterCollisionIndices(List<uint> indices)
        {
            indices.Clear();
            indices.AddRange(m_liSelfAndInterCollisionIndices);
        }

        public void SetSelfAndInterCollisionIndices(List<uint> indices) => m_liSelfAndInterCollisionIndices = new List<uint>(indices);

        public void GetVirtualParticleWeights(List<Vector3> weights)
        {
            weights.Clear();
            weights.AddRange(m_liVirtualParticleWeights);
        }

        public void SetVirtualParticleWeights(List<Vector3> weights) => m_liVirtualParticleWeights = new List<Vector3>(weights);
    }

    public class ParticleSystem : Component
    {
        private bool m_bPlaying;

        /// <summary>
        /// Nothing here sets the flag back to false, whereas Unity's isPlaying turns false after
        /// Stop or once a non-looping system has finished.
        /// </summary>
        public bool isPlaying => m_bPlaying;

        public void Play(bool withChildren = true)
        {
            m_bPlaying = true;
            if (!withChildren) return;
            foreach (ParticleSystem child in GetComponentsInChildren<ParticleSystem>(true))
                child.m_bPlaying = true;
        }
    }
}
