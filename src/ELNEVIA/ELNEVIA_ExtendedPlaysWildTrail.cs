/*
 * Holds the water and fish sprite renderers and the fish animator for a wild trail, and runs in
 * edit mode too.
 */
using UnityEngine;

namespace ELNEVIA
{
    [ExecuteInEditMode]
    public class ELNEVIA_ExtendedPlaysWildTrail : MonoBehaviour
    {
        public SpriteRenderer WaterSpriteRenderer;
        public SpriteRenderer FishSpriteRenderer;
        public Animator FishAnimator;
    }
}
