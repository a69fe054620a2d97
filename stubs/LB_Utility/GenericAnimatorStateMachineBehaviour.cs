// Replacement of the outside utility library LB_Utility for this project, written from its callers: state machine behaviour bound to an object.
using UnityEngine;

namespace LB_Utility.Unity.Animation
{
    /// <summary>
    /// A state machine behaviour that runs <see cref="Execute"/> for the object it was initialized
    /// with each time the animator enters its state.
    /// </summary>
    public abstract class GenericAnimatorStateMachineBehaviour<T> : StateMachineBehaviour
    {
        protected T m_classInstance;
        private bool m_bInitialized;

        /// <summary>
        /// Binds the behaviour to the object it acts on.
        /// </summary>
        public void Initialize(T _classInstance)
        {
            m_classInstance = _classInstance;
            m_bInitialized = true;
        }

        /// <summary>
        /// Runs <see cref="Execute"/> once the behaviour is initialized.
        /// </summary>
        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            if (m_bInitialized)
                Execute(animator, stateInfo, layerIndex);
        }

        /// <summary>
        /// What the behaviour does when its state is entered.
        /// </summary>
        protected abstract void Execute(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);
    }
}
