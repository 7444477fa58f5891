/*
 * Serializable holder for a single collect counter value.
 */
using System;

namespace Games.RTR2._Scripts.Grid.Collect
{
    [Serializable]
    public class CollectableState
    {
        public int collectCount;
    }
}
