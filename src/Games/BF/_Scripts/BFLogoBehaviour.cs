/*
 * Plays the logo animation sequence on every assigned controller: the sequence is built in Awake
 * and started in Start, so it exists before any controller plays it.
 */
using UnityEngine;
using _Core._Scripts.Utility;
using DG.Tweening;
using QuavoVia.Easing;

namespace Games.BF._Scripts
{
    public class BFLogoBehaviour : MonoBehaviour
    {
        [SerializeField] private SpriteAnimationController[] animationController;

        /// <summary>
        /// One sequence instance is shared by all controllers.
        /// </summary>
        private PlaySequenceDescriptor logoAnimationSequence;

        private void Awake()
        {
            logoAnimationSequence = new PlaySequenceDescriptor(-1, new[]
            {
                (new PlayDescriptor("logo", "idle", 1f), 60f),
                (new PlayDescriptor("logo", "loop", 1f), 0f),
                (new PlayDescriptor("logo", "idle", 1f), 0f),
            });
        }
        
        private void Start()
        {
            for (int i = 0; i < animationController.Length; i++)
            {
                animationController[i].PlaySequence(logoAnimationSequence);
            }
        }
    }
}
