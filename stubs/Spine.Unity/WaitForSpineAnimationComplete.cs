// Stand-in for Spine's Spine.Unity.WaitForSpineAnimationComplete: a coroutine waits on it until the track entry fires Complete (or End, if asked).
using UnityEngine;

namespace Spine.Unity
{
    public class WaitForSpineAnimationComplete : CustomYieldInstruction
    {
        bool fired;

        public WaitForSpineAnimationComplete(TrackEntry trackEntry, bool includeEndEvent = false)
        {
            if (trackEntry == null)
            {
                Debug.LogWarning("TrackEntry was null. Coroutine will continue immediately.");
                fired = true;
                return;
            }
            trackEntry.Complete += OnFired;
            if (includeEndEvent) trackEntry.End += OnFired;
        }

        void OnFired(TrackEntry trackEntry)
        {
            fired = true;
        }

        public override bool keepWaiting => !fired;
    }
}
