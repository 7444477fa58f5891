using UnityEngine;

namespace DoubleEagle
{
    /// <summary>
    /// One per reel column, indexed by column in the bonus's trail list.
    /// </summary>
    [ExecuteInEditMode]
    public class DE_ExtendedPlaysWildTrail : MonoBehaviour
    {
        public SpriteRenderer WaterSpriteRenderer;
        public SpriteRenderer FishSpriteRenderer;
        public Animator FishAnimator;
    }
}
