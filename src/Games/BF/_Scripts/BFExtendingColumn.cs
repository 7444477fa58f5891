/*
 * Drives one extendable reel column: a buffalo run animation plays while the reel skeleton levels
 * up, and a mask on maskParent is scaled taller partway through the run. Afterwards the reel loops
 * its static pose for the new level and the grid is told the column grew. extendIdx tracks the
 * current level and picks entries from the per-level animation and timing arrays. ResetColumn
 * plays the level-down animation, restores the mask and marks the column unextended with -1, while
 * ExtendStatic jumps straight to a given level without animation. Setup sets the level back to 0
 * before extending again.
 */
using System.Collections;
using _Core._Scripts.Utility;
using DG.Tweening;
using Spine.Unity;
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFExtendingColumn : MonoBehaviour
    {
        [SerializeField]
        private Transform maskParent;
        [SerializeField]
        private float columnMaskExtendOffset;
        [SerializeField]
        private int frontLayer = 6;
        [SerializeField]
        private int backLayer = 4;
        [SerializeField]
        private SkeletonAnimation m_reelSkeleton;
        [SerializeField]
        private AnimationReferenceAsset[] m_reelStaticAnimation;
        [SerializeField]
        private AnimationReferenceAsset[] m_reelLevelUpAnimation;
        [SerializeField]
        private AnimationReferenceAsset[] m_reelLevelDownAnimation;
        [SerializeField]
        private AnimationReferenceAsset m_reelStatic;
        [SerializeField]
        private SkeletonAnimation m_BuffaloSkeleton;
        [SerializeField]
        private AnimationReferenceAsset m_BuffaloRun;
        [SerializeField]
        private Vector3 m_BuffaloSkeletonPosition;
        [SerializeField]
        private CustomAudioClip m_BuffaloRunSfx;
        [SerializeField]
        private float[] m_TimingConfigDelay;
        
        [SerializeField]
        private int m_ColumnIndex;
        [SerializeField]
        private BFGrid m_Grid;
        
        /// <summary>
        /// Holds the running mask tween so that ResetColumn and ExtendStatic can kill it.
        /// </summary>
        private Tweener tweener;
        private int extendIdx = 0;
        private const int MAX_EXTEND_COUNT = 3;
        private const float c_RelevantDelay = 1f;
        /// <summary>
        /// Incremented on each reset; Extend captures it to detect a reset that happened during its
        /// wait.
        /// </summary>
        private int m_ResetVersion;
        
        public void Setup()
        {
            extendIdx = 0;
        }
        
        public void SetStatic()
        {
            m_reelSkeleton.state.SetAnimation(0, m_reelStatic, false);
        }

        public IEnumerator Extend()
        {
            int version = m_ResetVersion;
            // The reel is drawn in front while animating, and drops back to backLayer only after
            // the static animation completes.
            m_reelSkeleton.meshRenderer.sortingOrder = frontLayer;
            m_BuffaloSkeleton.transform.localPosition = m_BuffaloSkeletonPosition;
            m_BuffaloSkeleton.ClearState();
            
            m_BuffaloRunSfx.Play();
            
            m_BuffaloSkeleton.state.AddEmptyAnimation(0, 0, 0);
            m_BuffaloSkeleton.state.SetAnimation(0, m_BuffaloRun, false);
            m_reelSkeleton.state.SetAnimation(0, m_reelLevelUpAnimation[extendIdx], false);
            
            // The mask starts growing m_TimingConfigDelay[extendIdx] seconds before the buffalo
            // run ends. For example, a 2 s run with a delay of 0.6 starts it at 1.4 s.
            Invoke(nameof(ExtendMask), m_BuffaloRun.Animation.Duration - m_TimingConfigDelay[extendIdx]);
            
            yield return WaitForSecondsCustom.Get(m_reelLevelUpAnimation[extendIdx].Animation.Duration);
            
            // If ResetColumn ran during the wait, stop here so the level and the grid column
            // height are not advanced.
            if (version != m_ResetVersion)
                yield break;
            
            m_reelSkeleton.state.AddEmptyAnimation(0, 0, 0);
            m_reelSkeleton.state.SetAnimation(0, m_reelStaticAnimation[extendIdx], true);
            m_BuffaloSkeleton.ClearState();
            extendIdx++;

            // The level is capped at the last index, 2, so further extends replay the top-level
            // animations.
            if (extendIdx >= MAX_EXTEND_COUNT)
            {
                extendIdx = 2;
            }
            
            m_Grid.IncrementColumnHeight(m_ColumnIndex);
            yield return new WaitForSpineAnimationComplete(m_reelSkeleton.state.GetCurrent(0));
            
            m_reelSkeleton.meshRenderer.sortingOrder = backLayer;
        }
        
        private void ExtendMask()
        {
            // The tween animates a local copy and writes it to y on each update, so x is kept. For
            // example, y 1.5 with an offset of 0.5 tweens to 2.0 over half the current delay.
            float valueMask = maskParent.localScale.y;
            float result = valueMask + columnMaskExtendOffset;

            tweener = DOTween.To(() => valueMask, x => valueMask = x, result, m_TimingConfigDelay[extendIdx] * 0.5f)
                .OnUpdate(() =>
                {
                    maskParent.localScale = new Vector2(maskParent.localScale.x, valueMask);
                });
        }

        public IEnumerator ResetColumn()
        {
            StopCoroutine(Extend());
            // Invalidates any Extend still waiting on its timer.
            m_ResetVersion++;
            CancelInvoke(nameof(ExtendMask));
            
            tweener?.Kill(false);
            
            m_BuffaloSkeleton.ClearState();
            m_reelSkeleton.state.ClearTrack(0);

            // extendIdx is -1 after an earlier reset; in that case no level-down animation plays
            // and no wait happens.
            if (extendIdx >= 0)
            {
                m_reelSkeleton.state.SetAnimation(0, m_reelLevelDownAnimation[extendIdx], false);
            }
            
            maskParent.localScale = Vector2.one;
            
            if (extendIdx >= 0)
            {
                yield return WaitForSecondsCustom.Get(m_reelLevelDownAnimation[extendIdx].Animation.Duration + c_RelevantDelay);
            }
            
            extendIdx = -1;
            m_BuffaloSkeleton.ClearState();
            m_reelSkeleton.ClearState();
            m_reelSkeleton.state.SetAnimation(0, m_reelStatic, false);
        }

        public void ExtendStatic(int rowIndex)
        {
            CancelInvoke(nameof(ExtendMask));
            tweener?.Kill(false);
            extendIdx = rowIndex;
            
            m_reelSkeleton.state.ClearTrack(0);
            m_BuffaloSkeleton.ClearState();
            
            if (rowIndex == -1)
                return;
            
            m_reelSkeleton.ClearState();
            m_reelSkeleton.state.SetAnimation(0, m_reelStaticAnimation[rowIndex], false);

            // The mask height for a level is 1 plus one offset per level, so rowIndex 1 with an
            // offset of 0.5 gives 2.0. rowIndex -1 returns earlier and leaves the mask unchanged.
            float result = columnMaskExtendOffset * (rowIndex + 1) + 1;
            maskParent.localScale = new Vector2(maskParent.localScale.x, result);
        }
    }
}
