/*
 * Base for popups driven by an appear and a disappear timeline. Subclasses implement Show and set
 * IsOpen and IsClosing; Close only raises IsClosing. WaitUntilClose and WaitWhileOpen are reusable
 * yield instructions built in Awake, so they are null until Awake has run.
 */
using QuavoVia.Pool;
using UnityEngine;
using UnityEngine.Playables;

namespace Slot.ELNEVIA
{
    public abstract class FG2Slot_PopupBase : MonoBehaviour
    {
        [SerializeField]
        protected PlayableDirector appearTimeline;
        [SerializeField]
        protected PlayableDirector disappearTimeline;

        [Header("SFX"), SerializeField]
        protected CustomAudioClip PopUpIntroSfx;
        [SerializeField]
        protected CustomAudioClip PopUpLoopSfx;
        [SerializeField]
        protected CustomAudioClip PopUpOutroSfx;

        public abstract RoutineCancelToken Show();

        public WaitUntil WaitUntilClose { get; private set; }
        public WaitWhile WaitWhileOpen { get; private set; }
        public bool IsClosing { get; protected set; }
        public bool IsOpen { get; protected set; }

        protected virtual void Awake()
        {
            WaitUntilClose = new WaitUntil(() => IsClosing);
            WaitWhileOpen = new WaitWhile(() => IsOpen);
        }

        public virtual void Close()
        {
            IsClosing = true;
        }

        public virtual void CloseImmediate()
        {
            // Both timelines are stopped before the close flag is raised.
            appearTimeline.Stop();
            disappearTimeline.Stop();
            Close();
        }
    }
}
