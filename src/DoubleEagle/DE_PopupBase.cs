/*
 * Base for popups animated by appear and disappear timelines. Show is left to subclasses and
 * returns a cancel token, while isOpen and isClosing track which phase the popup is in. The wait
 * objects built in Awake let coroutines yield until Close sets isClosing, or until isOpen turns
 * false.
 */
using UnityEngine;
using UnityEngine.Playables;

namespace DoubleEagle
{
    public abstract class DE_PopupBase : MonoBehaviour
    {
        public WaitUntil WaitUntilClose { get; private set; }
        public WaitWhile WaitWhileOpen { get; private set; }

        [SerializeField]
        protected PlayableDirector appearTimeline;
        [SerializeField]
        protected PlayableDirector disappearTimeline;

        [Header("SFX")]
        [SerializeField]
        protected CustomAudioClip PopUpIntroSfx;
        [SerializeField]
        protected CustomAudioClip PopUpLoopSfx;
        [SerializeField]
        protected CustomAudioClip PopUpOutroSfx;

        public abstract RoutineCancelToken Show();

        public bool isClosing { get; protected set; }
        public bool isOpen { get; protected set; }


        protected virtual void Awake()
        {
            // Created once and reused by every coroutine that waits on this popup.
            WaitUntilClose = new WaitUntil(() => isClosing);
            WaitWhileOpen = new WaitWhile(() => isOpen);        
        }

        public virtual void Close()
        {
            isClosing = true;
        }

        public virtual void CloseImmediate()  
        {
            // Both timelines are halted before the closing flag is set, so no appear or disappear
            // motion keeps running.
            appearTimeline.Stop();
            disappearTimeline.Stop();
            Close();
        }

    }
}
