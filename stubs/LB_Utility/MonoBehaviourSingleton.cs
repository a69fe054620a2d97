// Replacement of the outside utility library LB_Utility for this project, written from its callers: MonoBehaviour singletons.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace LB_Utility.Singletons
{
    /// <summary>
    /// A MonoBehaviour of which one instance is reachable through <see cref="Instance"/>: the last
    /// one that woke up, until it is destroyed.
    /// </summary>
    public abstract class MonoBehaviourSingleton<T> : MonoBehaviour where T : MonoBehaviourSingleton<T>
    {
        #region Statics
        private static T s_instance;
        private static readonly List<Action> s_liInstanceCreatedListeners = new List<Action>();

        /// <summary>
        /// The registered instance; null when none is awake.
        /// </summary>
        public static T Instance => s_instance;

        /// <summary>
        /// Runs the listener at once when an instance exists, otherwise when the next instance wakes up.
        /// </summary>
        public static void AddInstanceCreatedListener(Action _listener)
        {
            if (s_instance != null)
            {
                _listener();
                return;
            }

            s_liInstanceCreatedListeners.Add(_listener);
        }
        #endregion Statics

        #region Unity Messages
        /// <summary>
        /// Registers this as the instance, then runs and clears the queued listeners.
        /// </summary>
        protected virtual void Awake()
        {
            s_instance = (T)this;

            Action[] arListeners = s_liInstanceCreatedListeners.ToArray();
            s_liInstanceCreatedListeners.Clear();
            for (int i = 0; i < arListeners.Length; i++)
            {
                arListeners[i]();
            }
        }

        /// <summary>
        /// Clears the instance if it is this one.
        /// </summary>
        protected virtual void OnDestroy()
        {
            if (ReferenceEquals(s_instance, this))
                s_instance = null;
        }
        #endregion Unity Messages
    }

    /// <summary>
    /// A singleton that creates its own GameObject the first time <see cref="Instance"/> is read
    /// while none exists.
    /// </summary>
    public abstract class MonoBehaviourSingletonLazy<T> : MonoBehaviourSingleton<T> where T : MonoBehaviourSingletonLazy<T>
    {
        /// <summary>
        /// The registered instance, created on a new GameObject named after the type when missing.
        /// </summary>
        public static new T Instance
        {
            get
            {
                if (MonoBehaviourSingleton<T>.Instance == null)
                    new GameObject(typeof(T).Name).AddComponent<T>();

                return MonoBehaviourSingleton<T>.Instance;
            }
        }
    }
}
