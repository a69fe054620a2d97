// Stand-in of the Highlight Plus plug-in for this project: keeps whether it is highlighted and what it highlights; draws nothing.
using UnityEngine;

namespace HighlightPlus
{
    /// <summary>
    /// Highlights a target's renderers while <see cref="highlighted"/> is set.
    /// </summary>
    public class HighlightEffect : MonoBehaviour
    {
        /// <summary>
        /// Whether the highlight is shown.
        /// </summary>
        public bool highlighted;

        [SerializeField] private Transform m_tTarget;
        [SerializeField] private Renderer[] m_arRenderers;

        /// <summary>
        /// Sets the highlighted object and its renderers.
        /// </summary>
        public void SetTargets(Transform _tTarget, Renderer[] _arRenderers)
        {
            m_tTarget = _tTarget;
            m_arRenderers = _arRenderers;
        }
    }
}
