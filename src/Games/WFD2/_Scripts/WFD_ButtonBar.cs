/*
 * Extends the main button bar so that every wager increase or decrease, after the base class has
 * applied it, plays a sound configured for the exact new wager, if one exists.
 */
namespace Games.WFD2._Scripts
{
    using _Core._Scripts;
    using UnityEngine;
    using UnityEngine.UI;

    /// <summary>
    /// Button Bar.
    /// </summary>
    public class WFD_ButtonBar : MainButtonBar
    {
        [System.Serializable]
        private class WagerSFX
        {
            public int wager;
            public CustomAudioClip sfx;
        }
        
        /// <summary>
        /// Entries are matched by exact wager value; wagers with no entry stay silent.
        /// </summary>
        [SerializeField] private WagerSFX[] wagerSfxs;

        protected override void IncreaseWager()
        {
            base.IncreaseWager();
            WagerChangedSfx();
        }

        protected override void DecreaseWager()
        {   
            base.DecreaseWager();
            WagerChangedSfx();
        }

        private void WagerChangedSfx()
        {
            int currentWager = Singleton<AbstractGameController>.Instance.CurrentWager;
            CustomAudioClip clip = null;
            // The loop never breaks, so if several entries share a wager, the last one in the
            // array is the one played.
            for (int i = 0; i < wagerSfxs.Length; i++)
            {
                var sfx = wagerSfxs[i];
                if (sfx.wager == currentWager)
                {
                    clip = sfx.sfx;
                }
            }
            
            // A missing match, or an entry with no clip assigned, plays nothing.
            if (clip != null)
            {
                Singleton<SoundManager>.Instance.PlaySingle(clip);
            }
        }
    }
}
