/*
 * A video deck window for the Lucky Lease bonus. It mirrors the bonus layout's skip button and
 * shows the current play count as the layout reports it. It asks for the lookup to be turned off 3
 * s after opening. When the bonus is skipped or its progress ends, it asks for the lookup to be
 * turned back on and disables the volume button.
 */
using System;
using TMPro;
using UnityEngine;
using Grid.OldModularGrid;

#pragma warning disable 618

namespace Games.RTR2._Scripts.VideoDeck
{
    public class RTR_LuckyLeaseVideoDeckWindow : GameVideoDeckWindowBase<RTR_GameController, RTR_GameLayout, MainButtonBar>
    {
        [Header("Strike It Rich")] 
        [SerializeField] 
        private TMP_Text playCount;
        
        [SerializeField] 
        private ImageButton skipButton;
        
        [SerializeField] 
        private ImageButton volumeButton;


        private RTR_LuckyLeaseController luckyLease;
        private RTR_LuckyLeaseLayout luckyLeaseLayout;
        
        public Action OnRequestTurnOnLookUp; 
        public Action OnRequestTurnOffLookUp;

        protected override void Start()
        {
            base.Start();
            // Index 2 of BonusList must hold the RTR_LuckyLeaseController. Its Layout supplies the
            // play counter and the skip button.
            luckyLease = gameController.BonusList[2] as RTR_LuckyLeaseController;
            luckyLeaseLayout = luckyLease.Layout;
            
            Initialize();
        }

        private void Initialize()
        {
            // Both a skip and the normal end of bonus progress run EndAndHide.
            luckyLease.OnSkipEvent += EndAndHide;
            luckyLease.OnBonusProgressEnded += EndAndHide;
            
            luckyLeaseLayout.OnCurrentPlayUpdateEvent += OnPlayCountUpdated;
            skipButton.SetSlaveMode(luckyLeaseLayout.SkipButton);
        }

        protected override void OnWindowOpenStart()
        {
            base.OnWindowOpenStart();
            volumeButton.Disabled = false;
        }

        protected override void OnWindowOpenEnd()
        {
            base.OnWindowOpenEnd();
            // The lookup is turned off 3 s after the window finishes opening, not immediately.
            InvokeAlternatives.Invoke(this, 3, () =>
            {
                OnRequestTurnOffLookUp?.Invoke();
            
            });
        }

        private void OnPlayCountUpdated(int current)
        {
            playCount.text = $"{current}";
        }

        private void EndAndHide()
        {
            OnRequestTurnOnLookUp?.Invoke();
            volumeButton.Disabled = true;
        }
    }
}
