// Stand-in for Unity's UnityEngine.Events.UnityEvent<T0>: a list of callbacks taking one argument, called by Invoke.
using System;

namespace UnityEngine.Events
{
    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call)
        {
            Add(call);
        }

        public void RemoveListener(UnityAction<T0> call)
        {
            Remove(call);
        }

        public void Invoke(T0 arg0)
        {
            Call(listener => ((UnityAction<T0>)listener)(arg0));
        }
    }
}
