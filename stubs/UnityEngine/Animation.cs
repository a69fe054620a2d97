// Stand-in of the Unity engine for this project: animator controllers with states, trigger
// transitions and state machine behaviours, override controllers and the Animator that runs
// them frame by frame. No pose is computed. Not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Controllers keep states and trigger transitions as name hashes, an override controller swaps
    /// clips on top of its base controller's, and the Animator copies each state's behaviours on
    /// first use, enters the first state, then on each UpdateAnimator call fires at most one
    /// triggered transition. Unlike Unity, there is a single layer, transition durations are
    /// ignored and nothing is blended.
    /// </summary>
    public class AnimationClip : Object { }

    public class StateMachineBehaviour : ScriptableObject
    {
        /// <summary>
        /// OnStateEnter is the only callback here; Unity also calls OnStateUpdate, OnStateExit,
        /// OnStateMove and OnStateIK.
        /// </summary>
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public struct AnimatorStateInfo
    {
        public int shortNameHash { get; internal set; }

        /// <summary>
        /// Only the short name hash is compared, so a layer-qualified full path gives false here,
        /// while Unity's IsName also accepts the full path.
        /// </summary>
        public bool IsName(string name) => Animator.StringToHash(name) == shortNameHash;
    }

    public struct AnimatorClipInfo
    {
        /// <summary>
        /// Only the clip is carried; Unity's AnimatorClipInfo also has a weight.
        /// </summary>
        public AnimationClip clip { get; internal set; }
    }

    /// <summary>
    /// One layer of states. The first state added is the default one; a transition from a null
    /// state leaves any state.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal sealed class State
        {
            internal string m_strName;
            internal int m_iHash;
            internal AnimationClip m_clip;
            internal StateMachineBehaviour[] m_arBehaviours;
        }

        private readonly List<State> m_liStates = new List<State>();
        private readonly List<(int iFrom, int iTrigger, int iTo)> m_liTransitions = new List<(int, int, int)>();

        internal virtual List<State> liStates => m_liStates;
        internal virtual List<(int iFrom, int iTrigger, int iTo)> liTransitions => m_liTransitions;
        internal virtual AnimationClip ResolveClip(AnimationClip _clip) => _clip;

        public void AddState(string stateName, AnimationClip clip, params StateMachineBehaviour[] behaviours)
        {
            m_liStates.Add(new State { m_strName = stateName, m_iHash = Animator.StringToHash(stateName), m_clip = clip, m_arBehaviours = behaviours });
        }

        public void AddTriggerTransition(string fromState, string trigger, string toState)
        {
            m_liTransitions.Add((fromState == null ? 0 : Animator.StringToHash(fromState), Animator.StringToHash(trigger), Animator.StringToHash(toState)));
        }
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private readonly Dictionary<AnimationClip, AnimationClip> m_dictOverrides = new Dictionary<AnimationClip, AnimationClip>(ReferenceEqualityComparer.Instance);

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            runtimeAnimatorController = controller;
        }

        internal override List<State> liStates => runtimeAnimatorController?.liStates ?? new List<State>();
        internal override List<(int iFrom, int iTrigger, int iTo)> liTransitions => runtimeAnimatorController?.liTransitions ?? new List<(int, int, int)>();
        internal override AnimationClip ResolveClip(AnimationClip _clip)
        {
            AnimationClip clip = runtimeAnimatorController != null ? runtimeAnimatorController.ResolveClip(_clip) : _clip;
            return clip != null && m_dictOverrides.TryGetValue(clip, out AnimationClip overrideClip) ? overrideClip : clip;
        }

        /// <summary>The override of a clip of the controller; null for none.</summary>
        public AnimationClip this[AnimationClip clip]
        {
            get => m_dictOverrides.TryGetValue(clip, out AnimationClip overrideClip) ? overrideClip : null;
            set
            {
                if (value == null) m_dictOverrides.Remove(clip);
                else m_dictOverrides[clip] = value;
            }
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (KeyValuePair<AnimationClip, AnimationClip> pair in overrides) this[pair.Key] = pair.Value;
        }
    }

    /// <summary>
    /// Runs one layer of its controller: the default state on start, trigger transitions each
    /// frame, cross-fades at once. Each animator has its own copy of every state behaviour.
    /// </summary>
    public class Animator : Behaviour
    {
        [SerializeField] private RuntimeAnimatorController m_controller;
        private RuntimeAnimatorController.State m_currentState;
        private readonly HashSet<int> m_hsTriggers = new HashSet<int>();
        private readonly Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]> m_dictBehaviours = new Dictionary<RuntimeAnimatorController.State, StateMachineBehaviour[]>();
        private bool m_bInitialized;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_controller;
            set
            {
                m_controller = value;
                m_bInitialized = false;
            }
        }

        /// <summary>FNV-1a hash of the name.</summary>
        public static int StringToHash(string name)
        {
            uint uHash = 2166136261;
            foreach (char c in name)
            {
                uHash ^= c;
                uHash *= 16777619;
            }
            return (int)uHash;
        }

        public void SetTrigger(int id)
        {
            EnsureInitialized();
            m_hsTriggers.Add(id);
        }

        public void ResetTrigger(int id) => m_hsTriggers.Remove(id);

        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration)
        {
            EnsureInitialized();
            RuntimeAnimatorController.State state = m_controller?.liStates.Find(x => x.m_iHash == stateHashName);
            if (state != null) EnterState(state);
        }

        public void Rebind()
        {
            m_bInitialized = false;
            EnsureInitialized();
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            EnsureInitialized();
            foreach (StateMachineBehaviour[] arBehaviours in m_dictBehaviours.Values)
                foreach (StateMachineBehaviour behaviour in arBehaviours)
                    if (behaviour is T result) return result;
            return null;
        }

        /// <summary>
        /// layerIndex is ignored because there is a single layer, unlike Unity, where each layer
        /// has its own current state.
        /// </summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            EnsureInitialized();
            return new AnimatorStateInfo { shortNameHash = m_currentState?.m_iHash ?? 0 };
        }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            EnsureInitialized();
            AnimationClip clip = m_currentState == null ? null : m_controller.ResolveClip(m_currentState.m_clip);
            return clip == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { clip = clip } };
        }

        /// <summary>One frame: the first transition whose trigger is set fires and uses it up.</summary>
        internal void UpdateAnimator()
        {
            EnsureInitialized();
            if (m_controller == null) return;
            foreach ((int iFrom, int iTrigger, int iTo) in m_controller.liTransitions)
            {
                if ((iFrom == 0 || iFrom == m_currentState?.m_iHash) && m_hsTriggers.Remove(iTrigger))
                {
                    RuntimeAnimatorController.State state = m_controller.liStates.Find(x => x.m_iHash == iTo);
                    if (state != null) EnterState(state);
                    return;
                }
            }
        }

        private void EnsureInitialized()
        {
            if (m_bInitialized || m_controller == null) return;
            m_bInitialized = true;
            m_hsTriggers.Clear();
            m_dictBehaviours.Clear();
            foreach (RuntimeAnimatorController.State state in m_controller.liStates)
                m_dictBehaviours[state] = Array.ConvertAll(state.m_arBehaviours, x => Instantiate(x));
            m_currentState = null;
            if (m_controller.liStates.Count > 0) EnterState(m_controller.liStates[0]);
        }

        private void EnterState(RuntimeAnimatorController.State _state)
        {
            m_currentState = _state;
            AnimatorStateInfo stateInfo = new AnimatorStateInfo { shortNameHash = _state.m_iHash };
            foreach (StateMachineBehaviour behaviour in m_dictBehaviours[_state])
            {
                try
                {
                    behaviour.OnStateEnter(this, stateInfo, 0);
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception, this);
                }
            }
        }
    }
}
