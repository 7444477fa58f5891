/*
 * Starts the same logo animation sequence on every assigned sprite animation controller when the
 * object starts.
 */
using UnityEngine;

namespace ELNEVIA 
{
    public class ELNEVIA_LogoBehaviour : MonoBehaviour
    {
        [SerializeField]
        SpriteAnimationController[] animationController;

        PlaySequenceDescriptor logoAnimationSequence;

        private void Awake()
        {
            // Built in Awake so it exists before Start passes this one instance to each
            // controller.
            logoAnimationSequence = new PlaySequenceDescriptor(-1,
               (new PlayDescriptor("logo", "idle"), 60f),
               (new PlayDescriptor("logo", "loop"), 0f),
               (new PlayDescriptor("logo", "idle"), 0f));
        }

        private void Start()
        {
            foreach (var animationController in animationController)
            {
                animationController.PlaySequence(logoAnimationSequence);
            }
        }
    }
}
