/*
 * Base popup state: isOpen and isClosing flags, plus cached yield instructions that wait on them.
 * Close only raises isClosing; subclasses drive the timelines and clear the flags.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace Games.BF._Scripts
{
    public abstract class BFPopupBase : MonoBehaviour
    {
        [SerializeField]
        protected PlayableDirector appearTimeline;
        [SerializeField]
        protected PlayableDirector disappearTimeline;
        
        [Header("SFX")]
        [SerializeField] protected CustomAudioClip PopUpIntroSfx;
        [SerializeField] protected CustomAudioClip PopUpLoopSfx;
        
        public WaitUntil WaitUntilClose { get; private set; }
        public WaitWhile WaitWhileOpen { get; private set; }
        
        public bool isClosing { get; protected set; }
        public bool isOpen { get; protected set; }

        /// <summary>
        /// Subclasses that override Awake must call this, or both wait properties stay null.
        /// </summary>
        protected virtual void Awake()
        {
            WaitUntilClose = new WaitUntil(() => isClosing);
            WaitWhileOpen = new WaitWhile(() => isOpen);
        }

        public abstract RoutineCancelToken Show();

        public virtual void Close()
        {
            isClosing = true;
        }

        public virtual void CloseImmediate()
        {
            Debug.Log("Closing Popup Immediate");
            // Both timelines are stopped before Close, and Close is virtual, so a subclass's Close
            // still runs.
            appearTimeline.Stop();
            disappearTimeline.Stop();
            Close();
        }
    }
}
