/*
 * Hair prefab component, loaded through its own ComponentReference type. InitializeData gives each
 * MagicaBoneCloth every runtime Magica collider the character currently has. It then subscribes to
 * the character's collider add and remove events so later changes reach the cloths too.
 * DestroyItem must be called with the same character to unsubscribe before the object is released
 * or destroyed. SetHairPropertyBlock pushes material property overrides to the hair renderer.
 */
using MagicaCloth;
using ELLEDEX.CharacterCreation.Character;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.ResourceManagement.ResourceProviders;

namespace ELLEDEX.CharacterCreation.Items
{
    [System.Serializable]
    public class HairCustomizationItemReference : ComponentReference<HairCustomizationItem>
    {
        public HairCustomizationItemReference(string guid) : base(guid)
        {

        }
    }

    public class HairCustomizationItem : MonoBehaviour
    {
        [SerializeField] SkinnedMeshRenderer m_hairRenderer;
        [SerializeField] MagicaBoneCloth[] m_arMagicaBoneCloths;

        /// <summary>
        /// Unsubscribes first, so the character's events stop calling into this object once it is
        /// gone.
        /// </summary>
        internal void DestroyItem(CustomizableCharacter _customizableCharacter)
        {
            _customizableCharacter.OnMagicaCollidersAdded -= AddMagicaColliders;
            _customizableCharacter.OnMagicaCollidersRemoved -= RemoveMagicaColliders;

            // Addressables.ReleaseInstance returns false for objects it did not instantiate; those
            // are destroyed directly.
            if (!Addressables.ReleaseInstance(gameObject))
                Destroy(gameObject);
        }

        internal void InitializeData(CustomizableCharacter _customizableCharacter)
        {
            // Adds the existing colliders first, because the events only report colliders added or
            // removed afterwards.
            AddMagicaColliders(_customizableCharacter.liRuntimeMagicaColliders);
            _customizableCharacter.OnMagicaCollidersAdded += AddMagicaColliders;
            _customizableCharacter.OnMagicaCollidersRemoved += RemoveMagicaColliders;
        }

        /// <summary>
        /// Every cloth receives every collider: 2 cloths and 3 colliders give 6 AddCollider calls.
        /// </summary>
        void AddMagicaColliders(IList<ColliderComponent> _liColliders)
        {
            for (int i = 0; i < m_arMagicaBoneCloths.Length; i++)
            {
                for (int j = 0; j < _liColliders.Count; j++)
                {
                    m_arMagicaBoneCloths[i].AddCollider(_liColliders[j]);
                }
            }
        }

        /// <summary>
        /// Mirrors AddMagicaColliders, removing each listed collider from every cloth.
        /// </summary>
        void RemoveMagicaColliders(IList<ColliderComponent> _liColliders)
        {
            for (int i = 0; i < m_arMagicaBoneCloths.Length; i++)
            {
                for (int j = 0; j < _liColliders.Count; j++)
                {
                    m_arMagicaBoneCloths[i].RemoveCollider(_liColliders[j]);
                }
            }
        }

        internal void SetHairPropertyBlock(MaterialPropertyBlock _hairPropertyBlock)
        {
            // With no renderer assigned, the property block is ignored.
            if (m_hairRenderer == null)
                return;

            m_hairRenderer.SetPropertyBlock(_hairPropertyBlock);
        }
    }
}
