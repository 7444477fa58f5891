/*
 * Picks a random Spine animation on track 0 of the eagle's SkeletonGraphic each time the previous
 * one completes. A subscription to the Complete event set up when the object is enabled keeps the
 * cycle going. The flying animation, which also plays its sound, is one extra outcome beside the
 * hover list.
 */
namespace SharedGames_5_50
{
    using Spine;
    using Spine.Unity;
    using UnityEngine;

    public class BG_EagleAnim : MonoBehaviour
    {
        [SerializeField] private string[] _hoverAnimsList;
        [SerializeField] private string _flyingAnim;

        [Header("SFX")]
        [SerializeField] private CustomAudioClip _flyingCycleSfx;

        SkeletonGraphic eagleSpineAnim;

        private void OnEnable()
        {
            this.eagleSpineAnim = GetComponent<SkeletonGraphic>();
            eagleSpineAnim.AnimationState.Complete += PlayEagleAnimation;
            // Complete fires only after an animation ends, so the first pick is made by hand; the
            // TrackEntry argument is never read.
            PlayEagleAnimation(new TrackEntry());
        }

        private void PlayEagleAnimation(TrackEntry state)
        {
            // The int upper bound is exclusive, so with three hover animations the result is 0 to
            // 3, each at 1 in 4, and the value equal to the list length selects flying.
            int randomIdleAnim = UnityEngine.Random.Range(0, _hoverAnimsList.Length + 1);
            Debug.Log("rand: " + randomIdleAnim);

            // play flying animation
            if (randomIdleAnim == this._hoverAnimsList.Length)
            {
                this.eagleSpineAnim.AnimationState.SetAnimation(0, _flyingAnim, false);
                _flyingCycleSfx.Play();
                return;
            }

            this.eagleSpineAnim.AnimationState.SetAnimation(0, _hoverAnimsList[randomIdleAnim], false);
        }
    }

}
