/*
 * Video deck window for the extended-plays bonus. On Start it takes the bonus at index 0 of the
 * controller's bonus list and makes its skip button follow that bonus's skip button. Opening
 * re-enables the volume button, and finishing the open asks for lookup to be turned off.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace Games.BF._Scripts
{
	public class BFExtendedPlaysVideoDeckWindow : GameVideoDeckWindowBase<BFGameController, BFGameLayout, MainButtonBar>
	{
		[Header("Extended Plays")]
		[SerializeField]
		private ImageButton skipButton;

		[SerializeField]
		private ImageButton volumeButton;

		[SerializeField]
		private TextMeshProUGUI playCount;
		
		private BFExtendedPlaysBonus extendedPlays;
		
		public Action OnRequestTurnOnLookUp;
		public Action OnRequestTurnOffLookUp;

		protected override void Start()
		{
			base.Start();
			
			// Slot 0 must hold a BFExtendedPlaysBonus, because Initialize dereferences this cast
			// result.
			extendedPlays = (gameController.bonuses[0] as BFExtendedPlaysBonus);
			
			Initialize();
		}

		private void Initialize()
		{
			skipButton.SetSlaveMode(extendedPlays.SkipButton);
		}
		
		protected override void OnWindowOpenEnd()
		{
			base.OnWindowOpenEnd();
			volumeButton.Disabled = false;
			
			// The deck controller sets this callback when it switches to this window; if it is
			// unset, nothing is called.
			OnRequestTurnOffLookUp?.Invoke();
		}
		
		protected override void OnWindowOpenStart()
		{
			base.OnWindowOpenStart();
			volumeButton.Disabled = false;
		}

		public void SetFreePlays(int plays, int totalPlays)
		{
			// For example, plays 2 and totalPlays 5 display "2 of 5".
			playCount.text = $"{plays} of {totalPlays}";
		}
	}
}
