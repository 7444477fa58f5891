/*
 * A video deck window for the Strike It Rich bonus, which is driven by the Diamonds Forever
 * controller. It mirrors the layout's skip button and shows the play count. On every open it links
 * each deck pick button to the coin at the same index in the scene's coin manager. Skipping or
 * ending the bonus asks for the lookup to be turned on and disables the volume button.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using Grid.OldModularGrid;

#pragma warning disable 618

namespace Games.RTR2._Scripts.VideoDeck
{
    public class RTR_StrikeItRichVideoDeckWindow : GameVideoDeckWindowBase<RTR_GameController, RTR_GameLayout, MainButtonBar>
    {
        [Header("Strike It Rich")] 
        [SerializeField] 
        private ImageButton skipButton;
        
        [SerializeField] 
        private ImageButton volumeButton;
        
        [SerializeField]
        private List<ImageButton> picks;

        [SerializeField] 
        private TMP_Text playCount;
        
        private MG_DiamondsForeverController strikeItRich;
        private RTR_SIR_CoinManager coinManager;

        public Action OnRequestTurnOnLookUp;
        public Action OnRequestTurnOffLookUp;

        private RTR_DiamondForeverLayout layout;

        protected override void Start()
        {
            base.Start();
            // Index 0 of BonusList must hold the MG_DiamondsForeverController. The coin manager is
            // found in the scene, and its Coins are matched to picks by index.
            strikeItRich = gameController.BonusList[0] as MG_DiamondsForeverController;
            layout = strikeItRich.layout;
            coinManager = FindObjectOfType<RTR_SIR_CoinManager>();
            
            Initialize();
        }

        private void Initialize()
        {
            strikeItRich.OnSkipEvent += EndAndHide;
            strikeItRich.OnBonusProgressEnded += EndAndHide;
            
            layout.OnCurrentPlayUpdateEvent += OnPlayCountUpdated;
            skipButton.SetSlaveMode(layout.SkipButton);
        }

        protected override void OnWindowOpenEnd()
        {
            Debug.Log("OnWindowOpenEnd");
            base.OnWindowOpenEnd();
        }

        private void OnPlayCountUpdated(int current)
        {
            playCount.text = $"{current}";
        }

        private void SetupPicks()
        {
            for (int i = 0; i < picks.Count; i++)
            {
                var pick = picks[i];
                // SetupPicks runs on every window open, so listeners are cleared first. Without
                // this, each opening would add another disable handler.
                pick.onClick.RemoveAllListeners();
                pick.SetSlaveMode(coinManager.Coins[i]);
                // pick is declared inside the loop body, so each lambda disables its own button.
                // picks.Count must not exceed the number of Coins, and each pick must be an
                // RTR_VideoDeckSIRCoin.
                pick.onClick.AddListener(() => pick.Disabled = true);
                (pick as RTR_VideoDeckSIRCoin).Setup();
            }
        }

        protected override void OnWindowOpenStart()
        {
            base.OnWindowOpenStart();
            volumeButton.Disabled = false;
            SetupPicks();
        }

        private void EndAndHide()
        {
            OnRequestTurnOnLookUp?.Invoke();
            volumeButton.Disabled = true;
        }
        
    }
}
