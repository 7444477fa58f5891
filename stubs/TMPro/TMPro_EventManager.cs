// Stand-in for TextMeshPro's TMPro.TMPro_EventManager: the events TextMeshPro raises, here that a text was laid out again.
using UnityEngine;

namespace TMPro
{
    public static class TMPro_EventManager
    {
        public static readonly FastAction<Object> TEXT_CHANGED_EVENT = new FastAction<Object>();
    }
}
