// Stand-in for Unity (stubs/): UnityEvent and UnityAction. Runtime listeners only; no persistent calls.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Holds the runtime listeners; an Inspector-wired (persistent) call never exists here.</summary>
    [Serializable]
    public abstract class UnityEventBase
    {
        // Runtime listeners are not serialized data, so a clone starts with none (the list is made on first use).
        [NonSerialized] private List<Delegate> listeners;

        public int GetPersistentEventCount() => 0;
        public Object GetPersistentTarget(int index) => null;
        public string GetPersistentMethodName(int index) => null;

        public void RemoveAllListeners() => listeners?.Clear();

        protected void Add(Delegate call)
        {
            if (call == null) return;
            (listeners ??= new List<Delegate>()).Add(call);
        }

        protected void Remove(Delegate call) => listeners?.RemoveAll(d => d.Equals(call));

        /// <summary>A copy, so listeners added or removed during an invoke take effect next time.</summary>
        protected Delegate[] Snapshot() => listeners == null ? Array.Empty<Delegate>() : listeners.ToArray();
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) => Add(call);
        public void RemoveListener(UnityAction call) => Remove(call);

        public void Invoke()
        {
            foreach (Delegate d in Snapshot())
                ((UnityAction)d)();
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) => Add(call);
        public void RemoveListener(UnityAction<T0> call) => Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (Delegate d in Snapshot())
                ((UnityAction<T0>)d)(arg0);
        }
    }
}
