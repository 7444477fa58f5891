/*
 * Adds a chain overlay to grid slot symbols: locked coin symbols show a chain animator while their
 * column is still locked, and TriggerUnlock plays the coin's unlock animation, its sound and the
 * chain's unlock together. SetUnlocked skips straight to the unlocked chain state, and
 * ResetAnimation returns the symbol to its idle pose.
 */
using ScriptsSharedByGames.Utils;
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFLockedHnRGridSlotSymbol : BFGridSlotSymbol
    {
        public static BFGameController GameController => Singleton<AbstractGameController>.Instance as BFGameController;

        /// <summary>
        /// Column this slot sits in, set in the inspector; SetSymbol asks the locked-rows
        /// controller whether it is unlocked.
        /// </summary>
        [SerializeField] private int m_columnIdx;

        private readonly int m_CoinChainIdle = Animator.StringToHash("Idle");
        private readonly IDDescriptor m_UnlockDescriptor = new IDDescriptor("unlock");
        private readonly int m_CoinChainUnlock = Animator.StringToHash("Unlock");
        
        //full unlocked
        private readonly int m_CoinChainUnlocked = Animator.StringToHash("Coin Unlocked");

        [SerializeField] private CustomAudioClip m_CoinUnlockSfx;
        public Animator CoinLockAnimator;

        public override void SetSymbol(SymbolType type)
        {
            this.Symbol = type;

            // The chain is reset to Idle and shown only for a locked coin in a column that is
            // still locked; the symbol animation goes to idle in every case.
            if (CoinLockAnimator != null)
            {
                CoinLockAnimator.SetTrigger(m_CoinChainIdle);
                
                var active = type.In(GameController.LockedCoinSymbols) && !GameController.LockedRowsHnRController.IsColumnUnlocked(m_columnIdx);
                CoinLockAnimator.gameObject.SetActive(active);
            }
            
            spriteAnimationController.SetAnimation(idleIDDescriptor.idHash, SymbolTypeMapper.GetHashFromType(this.Symbol));
            lastAnimationState = idleIDDescriptor.idHash;
        }

        /// <summary>
        /// Returns true only for a locked coin, which then plays its unlock animation once and
        /// falls back to an idle breaker when that completes.
        /// </summary>
        public virtual bool TriggerUnlock()
        {
            if (Symbol.In(GameController.LockedCoinSymbols))
            {
                //anim
                spriteAnimationController.Play(m_UnlockDescriptor.idHash, GetSymbolHash(), 
                    1f, false, 2, null, null, () =>
                    {
                        PlayIdleBreaker();
                    }, GameController);
                m_CoinUnlockSfx.Play();
                CoinLockAnimator.SetTrigger(m_CoinChainUnlock);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Animator.Play jumps the chain straight to the Coin Unlocked state with no unlock
        /// transition.
        /// </summary>
        public virtual void SetUnlocked()
        {
            CoinLockAnimator.Play(m_CoinChainUnlocked);
        }

        /// <summary>
        /// Stops any running scale, colour and move coroutines and both reveal animations,
        /// releasing and clearing the reveal animations, then restores the default position and
        /// scale before playing idle and stopping the expectation effect.
        /// </summary>
        public override void ResetAnimation()
        {
            if (scaleToCoroutine != null)
            {
                StopCoroutine(scaleToCoroutine);
            }

            if (colorCoroutine != null)
            {
                StopCoroutine(colorCoroutine);
            }

            if (moveToCoroutine != null)
            {
                StopCoroutine(moveToCoroutine);
            }

            if (revealOutAnimation != null)
            {
                revealOutAnimation.Stop(this);
                revealOutAnimation.Release();
                revealOutAnimation = null;
            }

            if (revealInAnimation != null)
            {
                revealInAnimation.Stop(this);
                revealInAnimation.Release();
                revealInAnimation = null;
            }

            this.localPosition = defaultRenderLocalPosition;
            this.scale = defaultRenderScale;
            
            spriteAnimationController.Play(idleIDDescriptor.idHash, GetSymbolHash(), 1f, false, -1, null, null, null, GameController);

            StopExpect();
        }
    }
}
