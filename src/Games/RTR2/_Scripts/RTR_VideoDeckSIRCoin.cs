/*
 * Mirrors an RTR_SIR_Coin on an image button. Setup treats the master button as the coin and
 * listens to its click and animation events, and each handler copies the coin's current sprite,
 * colour and size into img. Select and skip-select turn the glow on, remove and reset turn it off,
 * and a click greys the image. Setup must run after the master button is assigned, and each call
 * adds the listeners again.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;

namespace Games.RTR2._Scripts
{
    public class RTR_VideoDeckSIRCoin : ImageButton
    {
        private RTR_SIR_Coin masterCoin;
        private Coroutine syncSpriteCoroutine;
        /// <summary>
        /// For example, a 200 by 200 pixel sprite gives a 76 by 76 rect.
        /// </summary>
        private const float spriteToImageProportion = 0.38f;
        [SerializeField]
        private GameObject glow;
        private bool isSyncing;
        protected override void Start()
        {
            base.Start();
            img.rectTransform.sizeDelta = img.sprite.rect.size * spriteToImageProportion;
        }

        public void Setup()
        {
            masterCoin = masterButton as RTR_SIR_Coin;
            masterCoin.onClick.AddListener(OnClickEvent);
            masterCoin.OnEndSelectAnimationEvent += MasterCoinOnTriggerSelectAnimationEvent;
            masterCoin.OnEndRemoveAnimationEvent += MasterCoinOnTriggerRemoveAnimationEvent;
            masterCoin.OnEndSkipSelectAnimationEvent += MasterCoinOnTriggerSkipSelectAnimationEvent;
            masterCoin.OnResetVisuals += MasterCoinOnResetVisuals;
        }

        public void OnClickEvent()
        {
            img.color = Color.grey;
        }
        
        private void MasterCoinOnResetVisuals(RTR_SIR_Coin coin)
        {
            SyncronizeSprite(coin.spriteRenderer);
            glow.SetActive(false);
        }
        
        private void MasterCoinOnTriggerSelectAnimationEvent(RTR_SIR_Coin coin)
        {
            SyncronizeSprite(coin.spriteRenderer);
            glow.SetActive(true);
        }

        private void MasterCoinOnTriggerRemoveAnimationEvent(RTR_SIR_Coin coin)
        {
            SyncronizeSprite(coin.spriteRenderer);
            glow.SetActive(false);
        }

        private void MasterCoinOnTriggerSkipSelectAnimationEvent(RTR_SIR_Coin coin)
        {
            SyncronizeSprite(coin.spriteRenderer);
            glow.SetActive(true);
        }

        /// <summary>
        /// Copies the renderer's state once, at the moment the event fires.
        /// </summary>
        private void SyncronizeSprite(SpriteRenderer spriteRenderer)
        {
            img.sprite = spriteRenderer.sprite;
            img.color = spriteRenderer.color;
            img.rectTransform.sizeDelta = spriteRenderer.sprite.rect.size * spriteToImageProportion;
        }

        /// <summary>
        /// Copies the master's sprite and colour every frame until DirectorOnstopped, which is
        /// subscribed to the director's stopped event, clears isSyncing.
        /// </summary>
        private IEnumerator SyncSprite(PlayableDirector director)
        {
            director.stopped += DirectorOnstopped;
            isSyncing = true;
            var masterButtonSpriteRenderer = (masterButton as SpriteButton).spriteRenderer;
            while (isSyncing)
            {
                img.sprite = masterButtonSpriteRenderer.sprite;
                img.color =  masterButtonSpriteRenderer.color;
                yield return null;
            }
        }

        private void DirectorOnstopped(PlayableDirector director)
        {
            StopCoroutine(syncSpriteCoroutine);
            isSyncing = false;
        }
    }
}
