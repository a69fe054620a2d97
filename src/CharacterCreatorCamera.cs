/*
 * Moves this camera toward whatever anchor transform the character creator assigns, each frame.
 * Position is smoothed with SmoothDamp; rotation is smoothed by damping the remaining angle toward
 * zero and slerping by the fraction covered. With no anchor the camera stays where it is.
 */
using LB_Utility.Unity.Extensions;
using UnityEngine;

namespace ELLEDEX.CharacterCreation
{
    /// <summary>
    /// Camera for the CharacterCreator UI
    /// </summary>
    public class CharacterCreatorCamera : MonoBehaviour, ICharacterCreatorCamera
    {
        #region Data

        [SerializeField]
        private Camera m_camera;

        /// <summary>
        /// Roughly the time SmoothDamp takes to reach the target; the Min attribute keeps inspector
        /// values at 0 or above.
        /// </summary>
        [SerializeField, Min(0f)]
        private float m_fSmoothTime = 0.25f;

        private Transform m_tAnchor;

        /// <summary>
        /// Velocities persist across frames through the ref parameters and are not reset when the
        /// anchor changes, so a switch keeps the current momentum.
        /// </summary>
        private Vector3 m_v3Velocity;
        private float m_fAngularVelocity;

        public Camera Camera => m_camera;

        #endregion Data

        #region Movement

        private void Update()
        {
            MoveToAnchor();
        }

        private void MoveToAnchor()
        {
            if (m_tAnchor == null) return;

            Vector3 v3SmoothPosition = Vector3.SmoothDamp(transform.position, m_tAnchor.position, ref m_v3Velocity, m_fSmoothTime);
            float angleBetweenRotations = Quaternion.Angle(transform.rotation, m_tAnchor.rotation);
            // At zero angle only the position moves, which also avoids dividing by zero below.
            if (angleBetweenRotations > 0f)
            {
                // find interpolation amount based on the difference between start and destination rotation
                float angle = Mathf.SmoothDampAngle(angleBetweenRotations, 0f, ref m_fAngularVelocity, m_fSmoothTime);
                // The damped angle becomes the fraction covered: with 40 degrees left and 30 after
                // damping, 1 - 30/40 = 0.25, so this frame turns a quarter of the remaining way.
                angle = 1f - angle / angleBetweenRotations;

                Quaternion qSmoothRotation = Quaternion.Slerp(transform.rotation, m_tAnchor.rotation, angle);
                transform.SetPositionAndRotation(v3SmoothPosition, qSmoothRotation);
            }
            else
            {
                transform.position = v3SmoothPosition;
            }
        }

        public void ISetCameraAnchor(Transform _tAnchor)
        {
            // A null anchor stops all movement until a new one is set.
            m_tAnchor = _tAnchor;
        }

        #endregion Movement
    }
}
