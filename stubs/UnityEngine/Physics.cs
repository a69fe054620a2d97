// Stand-in of the Unity engine for this project: colliders, the camera's screen projection and
// raycasts against capsule colliders. Not Unity's code.
using System;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;
        public float height = 2f;
        /// <summary>Axis of the capsule: 0 = x, 1 = y, 2 = z.</summary>
        public int direction = 1;

        /// <summary>Distance along the ray to the capsule's surface, or -1 when the ray misses.</summary>
        internal float fIntersect(Ray _ray)
        {
            Vector3 v3Scale = transform.lossyScale;
            Vector3 v3Axis = direction == 0 ? Vector3.right : direction == 2 ? Vector3.forward : Vector3.up;
            float fAxisScale = Math.Abs(direction == 0 ? v3Scale.x : direction == 2 ? v3Scale.z : v3Scale.y);
            float fRadius = radius * Math.Max(Math.Abs(v3Scale.x), Math.Max(Math.Abs(v3Scale.y), Math.Abs(v3Scale.z)));
            float fHalf = Math.Max(0f, height * fAxisScale * 0.5f - fRadius);
            Vector3 v3Center = transform.TransformPoint(center);
            Vector3 v3Direction = transform.rotation * v3Axis;
            Vector3 v3SegmentStart = v3Center - v3Direction * fHalf;

            // Closest points between the ray and the capsule's inner segment.
            Vector3 v3Segment = v3Direction * (2f * fHalf);
            Vector3 v3Offset = _ray.origin - v3SegmentStart;
            float fA = Vector3.Dot(_ray.direction, _ray.direction), fB = Vector3.Dot(_ray.direction, v3Segment), fC = Vector3.Dot(v3Segment, v3Segment);
            float fD = Vector3.Dot(_ray.direction, v3Offset), fE = Vector3.Dot(v3Segment, v3Offset);
            float fDenominator = fA * fC - fB * fB;
            float fS = fDenominator > 1e-6f ? Mathf.Clamp01((fA * fE - fB * fD) / fDenominator) : 0f;
            float fT = Math.Max(0f, (fB * fS - fD) / fA);
            float fDistance = Vector3.Distance(_ray.origin + _ray.direction * fT, v3SegmentStart + v3Segment * fS);
            if (fDistance > fRadius) return -1f;
            // A ray whose origin lies inside the capsule can still report a hit here, whereas
            // Unity's raycast does not detect a collider that contains the ray's origin.
            return Math.Max(0f, fT - (float)Math.Sqrt(fRadius * fRadius - fDistance * fDistance));
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        /// <summary>
        /// Screen size is a settable field fixed at 1920 by 1080 by default, whereas Unity's
        /// pixelWidth and pixelHeight are read-only and come from the screen or render target.
        /// </summary>
        public int pixelWidth = 1920;
        public int pixelHeight = 1080;

        private float fTanHalfFov => (float)Math.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float fAspect = pixelWidth / (float)pixelHeight;
            Vector3 v3Local = new Vector3((pos.x / pixelWidth * 2f - 1f) * fTanHalfFov * fAspect, (pos.y / pixelHeight * 2f - 1f) * fTanHalfFov, 1f);
            return new Ray(transform.position, transform.rotation * v3Local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float fAspect = pixelWidth / (float)pixelHeight;
            Vector3 v3Local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3((v3Local.x / (v3Local.z * fTanHalfFov * fAspect) + 1f) * 0.5f * pixelWidth,
                               (v3Local.y / (v3Local.z * fTanHalfFov) + 1f) * 0.5f * pixelHeight, v3Local.z);
        }
    }

    public static class Physics
    {
        /// <summary>
        /// Nearest enabled capsule collider, on an active object of a loaded scene, whose layer is
        /// in the mask.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            hitInfo = default;
            bool bHit = false;
            for (int iScene = 0; iScene < SceneManager.sceneCount; iScene++)
            {
                foreach (GameObject goRoot in SceneManager.GetSceneAt(iScene).GetRootGameObjects())
                {
                    // Only capsule colliders are tested here, unlike Unity's Physics.Raycast,
                    // which also hits box, sphere, mesh and other colliders.
                    foreach (CapsuleCollider collider in goRoot.GetComponentsInChildren<CapsuleCollider>())
                    {
                        if (!collider.enabled || (layerMask & (1 << collider.gameObject.layer)) == 0) continue;
                        if (collider.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                        float fDistance = collider.fIntersect(ray);
                        if (fDistance < 0f || fDistance > maxDistance || (bHit && fDistance >= hitInfo.distance)) continue;
                        hitInfo = new RaycastHit { collider = collider, distance = fDistance };
                        bHit = true;
                    }
                }
            }
            return bHit;
        }
    }
}
