/*
 * Video deck window for the locked-row hold-and-respin bonus. On Start it takes the bonus at index
 * 2 of the controller's bonus list and makes its own skip button follow that bonus's skip button.
 * Opening the window re-enables the volume button, and finishing the open asks for lookup to be
 * turned off.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Games.BF._Scripts
{
	public class BFEagleFishingVideoDeckWindow : GameVideoDeckWindowBase<BFGameController, BFGameLayout, MainButtonBar>
	{
		[Header("Eagle Fishing")]
		[SerializeField]
		private ImageButton skipButton;

		[SerializeField]
		private ImageButton volumeButton;

		[SerializeField]
		private TextMeshProUGUI playCount;
		
		private BFLockedRowHnRBonus lockedHNR;
		
		public Action OnRequestTurnOnLookUp;
		public Action OnRequestTurnOffLookUp;
		
		protected override void Start()
		{
			base.Start();
			
			// Slot 2 must hold a BFLockedRowHnRBonus, because Initialize dereferences the result
			// of this cast.
			lockedHNR = (gameController.bonuses[2] as BFLockedRowHnRBonus);
			Initialize();
		}
		
		private void Initialize()
		{
			skipButton.SetSlaveMode(lockedHNR.SkipButton);
		}
		
		protected override void OnWindowOpenEnd()
		{
			base.OnWindowOpenEnd();
			volumeButton.Disabled = false;
			
			// The deck controller assigns this callback after ChangeWindow; if it is unset, the
			// null-conditional skips the call.
			OnRequestTurnOffLookUp?.Invoke();
		}
		
		protected override void OnWindowOpenStart()
		{
			base.OnWindowOpenStart();
			volumeButton.Disabled = false;
		}

		public void SetFreePlays(int plays, int totalPlays)
		{
			// For example, plays 3 and totalPlays 10 display "3 of 10".
			playCount.text = $"{plays} of {totalPlays}";
		}
	}
}
