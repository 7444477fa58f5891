using UnityEngine;
using UnityEngine.Playables;

namespace ELNEVIA
{
    /// <summary>
    /// Base popup of the game's bonuses: Show plays the appear timeline, Close raises the closing
    /// flag that the show routine answers with the disappear timeline.
    /// </summary>
    public abstract class ELNEVIA_PopupBase : MonoBehaviour
    {
        [SerializeField]
        protected PlayableDirector appearTimeline;
        [SerializeField]
        protected PlayableDirector disappearTimeline;

        [Header("SFX")]
        [SerializeField]
        protected CustomAudioClip PopUpIntroSfx;
        [SerializeField]
        protected CustomAudioClip PopUpOutroSfx;

        public abstract RoutineCancelToken Show();

        /// <summary>
        /// Built in Awake; a subclass overriding Awake calls base.
        /// </summary>
        public WaitWhile WaitWhileOpen { get; private set; }
        public bool IsClosing { get; protected set; }
        public bool IsOpen { get; protected set; }

        protected virtual void Awake()
        {
            WaitWhileOpen = new WaitWhile(() => IsOpen);
        }

        public virtual void Close()
        {
            IsClosing = true;
        }

        /// <summary>
        /// Stops both timelines where they stand, then marks the popup closing.
        /// </summary>
        public virtual void CloseImmediate()
        {
            appearTimeline.Stop();
            disappearTimeline.Stop();
            Close();
        }
    }
}
