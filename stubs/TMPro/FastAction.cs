// Stand-in for TextMeshPro's TMPro.FastAction: a list of handlers called in the order added, each added once.
using System;
using System.Collections.Generic;

namespace TMPro
{
    public class FastAction<A>
    {
        readonly List<Action<A>> handlers = new List<Action<A>>();

        public void Add(Action<A> rhs)
        {
            if (!handlers.Contains(rhs)) handlers.Add(rhs);
        }

        public void Remove(Action<A> rhs)
        {
            handlers.Remove(rhs);
        }

        public void Call(A a)
        {
            foreach (Action<A> handler in handlers.ToArray()) handler(a);
        }
    }
}
