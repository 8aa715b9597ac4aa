// Stand-in for Unity (UnityEngine.Events): events with runtime listeners, called in the order added.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    /// <summary>
    /// An event without argument; Invoke calls every listener added with AddListener.
    /// </summary>
    [Serializable]
    public class UnityEvent
    {
        private List<UnityAction> calls;

        public void AddListener(UnityAction call) => (calls ??= new List<UnityAction>()).Add(call);

        public void RemoveListener(UnityAction call) => calls?.Remove(call);

        public void RemoveAllListeners() => calls?.Clear();

        public void Invoke()
        {
            if (calls == null)
            {
                return;
            }
            foreach (UnityAction call in calls.ToArray())
            {
                call();
            }
        }
    }

    /// <summary>
    /// An event with one argument; Invoke calls every listener added with AddListener.
    /// </summary>
    [Serializable]
    public class UnityEvent<T0>
    {
        private List<UnityAction<T0>> calls;

        public void AddListener(UnityAction<T0> call) => (calls ??= new List<UnityAction<T0>>()).Add(call);

        public void RemoveListener(UnityAction<T0> call) => calls?.Remove(call);

        public void RemoveAllListeners() => calls?.Clear();

        public void Invoke(T0 arg0)
        {
            if (calls == null)
            {
                return;
            }
            foreach (UnityAction<T0> call in calls.ToArray())
            {
                call(arg0);
            }
        }
    }
}
