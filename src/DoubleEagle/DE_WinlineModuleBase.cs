/*
 * Presents one winning line. Build finds the line's slots from the pattern data and traces a
 * LineRenderer through them. The intro and loop coroutines highlight the winning slots, show
 * frames and prize text, play the timeline, then wait until no slot is triggering and the director
 * has stopped. InternalEndAnimation and InternalKill undo the highlighting, and only InternalKill
 * also stops the timeline. Scatter wins get frames but no line or timeline.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using static PaytableValues.Logic;

using UnityEngine;
using UnityEngine.Playables;

using TMPro;

using com.telbeno.common.log;

using _Core._Scripts.Utility;


namespace DoubleEagle
{
	
	[RequireComponent(typeof(PlayableDirector), typeof(LineRenderer))]
	public abstract class DE_WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL> : AbstractWinlineModule<DE_WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL>, GRIDSLOT, DE_WinlineControllerData>
		where GRIDSLOT : DE_GridSlotBase
		where GRIDSLOTSYMBOL : DE_GridSlotSymbolBase
	{
		
		
		#region Fields
		
		/// <summary>
		/// Built in Awake because its lambda reads instance state. It holds a coroutine while any
		/// winline slot is still triggering.
		/// </summary>
		protected WaitWhile waitSymbolsTriggering;
		
		
		
		
		/// <summary>
		/// Frames are paired with winlineSlots by index, so there must be at least as many frames
		/// as winning slots.
		/// </summary>
		[field:SerializeField] public List<DE_FrameGridSlotBehaviour> slotFrames { get; private set; } = new List<DE_FrameGridSlotBehaviour>();

		[SerializeField] protected float introAnimationEndDelay = 0.5f;
		[SerializeField] protected float loopAnimationEndDelay = 0.5f;

		
		[SerializeField] protected TMP_Text prizeText;
		
		protected List<GRIDSLOT> lineSlots = new List<GRIDSLOT>(5);

		/// <summary>
		/// Pushes the line's endpoints this far beyond the outer symbols so the line extends past
		/// them.
		/// </summary>
		[SerializeField] private Vector3 lineEndCapOffset = new Vector3(5, 0, 0);

		
		protected WaitWhile WaitWhilePlaying;
		protected const string defaultLayer = "Default";
		protected static readonly com.telbeno.common.log.ILog logger = com.telbeno.common.log.LoggerFactory.getLogger( typeof( DE_WinlineModuleBase<GRIDSLOT, GRIDSLOTSYMBOL> ) ); 

		#endregion

		#region Behaviour Methods

		private PlayableDirector pDirector;
		private LineRenderer lineRender;
		
		protected override void Awake( ) { 
			
			base.Awake( );
			
			waitSymbolsTriggering = new WaitWhile( ( ) => { for ( int i = 0; i < winlineSlots.Count; i++ ) if ( winlineSlots[ i ].isTriggering ) return true; return false; } );
			
			prizeText.gameObject.SetActive( false );
			
			pDirector    = GetComponent<PlayableDirector>( );
			pDirector.timeUpdateMode  = DirectorUpdateMode.GameTime;
			// With no wrap mode the timeline stops at its end instead of looping or holding, so
			// WaitWhilePlaying can finish.
			pDirector.extrapolationMode = DirectorWrapMode.None;
			lineRender   = GetComponent<LineRenderer>( );
			lineRender.useWorldSpace = true;
			
			WaitWhilePlaying = new WaitWhile(PlayingCheck);
		}
		
		#endregion
		
		#region Private Methods

		protected virtual bool PlayingCheck()
		{
			return pDirector.state == PlayState.Playing;
		}

		#endregion


		#region Public Methods

		public override void Build( List<GRIDSLOT> allSlots, WinlineData winlineData, Action onBeforeBuild = null, DE_WinlineControllerData data = default( DE_WinlineControllerData ) )
		{
			base.Build( allSlots, winlineData, onBeforeBuild, data );
			prizeText.text = winlineData.prize.FormatCash(  );


			// Every frame starts hidden, and only the first winlineSlots.Count frames get Setup,
			// so frames left from a longer previous line stay off.
			for ( int i = 0; i < slotFrames.Count; i++ ) slotFrames[ i ].gameObject.SetActive( false );

			for ( int i = 0; i < winlineSlots.Count; i++ ) slotFrames[ i ].Setup( winlineSlots[ i ] );
			
			
			// Scatter wins draw no line: the timeline is rewound and stopped, and the line points
			// are left unchanged.
			if ( winlineData.IsScatter )
			{
				StopAnimation();
				return;
			}
			
			
			lineSlots.Clear(  );
			
			// An out-of-range line index only logs an error and leaves the line as it was.
			if (winlineData.line < data.lineMatchPattern.Count)
			{
				LineMatchPattern currenWinlineMatchPattern = data.lineMatchPattern[winlineData.line];
				for ( int i = 0; i < currenWinlineMatchPattern.coordsList.Count; i++ )
				{
					Vector2Int coords = currenWinlineMatchPattern.coordsList[ i ];
					for ( int j = 0; j < allSlots.Count; j++ ) {
						GRIDSLOT slot = allSlots[ j ];
						if ( slot.GetCoords(  ) == coords ) {
							slot.ResetAnimation(  );
							lineSlots.Add( slot );
							break;
						}
					}
				}

				// If any pattern coordinate had no matching slot, this returns before drawing and
				// keeps the renderer's previous points.
				if (lineSlots.Count != currenWinlineMatchPattern.coordsList.Count)
				{
					logger.PLAYER_ERROR( GameLogCategory.GRID, "No Winline Match Pattern found for line:", winlineData.line );
					return;
				}

				// Two extra points hold the offset end caps. For a 5-slot line, positionCount is
				// 7. Index 0 sits beyond the last slot, indices 1 to 5 are the slots from last to
				// first, and index 6 sits beyond the first slot.
				int totalSlotLine = lineSlots.Count + 2;
				lineRender.positionCount = totalSlotLine;
				lineRender.SetPosition(0, lineSlots[lineSlots.Count - 1].SlotSymbol.position + lineEndCapOffset);
				lineRender.SetPosition(totalSlotLine-1, lineSlots[0].SlotSymbol.position - lineEndCapOffset);
				
				for (int j = lineSlots.Count, i = 0; i < j; i++)
				{
					GRIDSLOT commonGridSlot = lineSlots[j - 1 - i];
					lineRender.SetPosition(i + 1, commonGridSlot.SlotSymbol.position);
				}
			}
			else
			{
				logger.ERROR( LogCategory.IN_GAME, "Winline Line index is out of range" );
			}
		}

		#endregion


		#region Coroutines

		protected override IEnumerator InternalIntroAnimation()
		{
			
			float frameTriggerInterval = AbstractGameController.GetFloatSetting( "Grid", "FrameTriggerInterval" );

			for ( int i = 0; i < winlineSlots.Count; i++ )
			{
				winlineSlots[ i ].SetFocused( true );
				winlineSlots[ i ].OffsetSortingOrder(2);
				winlineSlots[ i ].SetLayer( defaultLayer );
			}
			
			if ( !winlineData.IsScatter )
			{
				PlayAnimation();

			}

			for ( int i = 0; i < slotFrames.Count; i++ )
			{
				// Only frames still active after Build, with a matching winline slot, are shown
				// and trigger that slot.
				if ( slotFrames[ i ].gameObject.activeSelf && i < winlineSlots.Count )
				{
					slotFrames[ i ].SetVisible( true );
					WinlineSlots[ i ].TriggerAnimation(  );
				}
			}
			
			//Wait until all symbols have played their triggered animation(s)
			yield return waitSymbolsTriggering;
			// For scatters the director was stopped in Build, so this continues immediately.
			yield return WaitWhilePlaying;

			
			for ( int i = 0; i < winlineSlots.Count; i++ )
			{
				winlineSlots[ i ].OffsetSortingOrder( 0 );
			}
			
			
			yield return WaitForSecondsCustom.Get( introAnimationEndDelay, true, false );

		}


		protected override IEnumerator InternalLoopAnimation()
		{
			
			for ( int i = 0; i < winlineSlots.Count; i++ )
			{
				// Unlike the intro, this activates a frame for every winning slot, so slotFrames
				// must cover winlineSlots here too.
				slotFrames[i].gameObject.SetActive(true);
				slotFrames[ i ].SetVisible( true );
				winlineSlots[ i ].SetFocused( true, true );
				winlineSlots[ i ].OffsetSortingOrder(2);
				winlineSlots[ i ].SetLayer( defaultLayer );
			}
			
			if ( !winlineData.IsScatter )
			{
				PlayAnimation();
			}

			for ( int i = 0; i < winlineSlots.Count; i++ )
			{
				WinlineSlots[ i ].TriggerAnimation(  );
			}

			prizeText.gameObject.SetActive( true );
			yield return waitSymbolsTriggering;
			prizeText.gameObject.SetActive( false );
			yield return WaitWhilePlaying;


			for ( int i = 0; i < winlineSlots.Count; i++ )
			{
				winlineSlots[ i ].ResetSortingOrder();
			}
			
			
			yield return WaitForSecondsCustom.Get( loopAnimationEndDelay, true, false );

		}


		protected override IEnumerator InternalEndAnimation()
		{
			
			for ( int i = 0; i < winlineSlots.Count; i++ )
			{
				winlineSlots[ i ].ResetAnimation(  );

				winlineSlots[ i ].OffsetSortingOrder( 0 );


				// Inactive frames are skipped, and active ones are hidden but stay active.
				if ( slotFrames[ i ].gameObject.activeSelf )
				{
					slotFrames[ i ].SetVisible( false );
				}

			}

			prizeText.gameObject.SetActive( false );


			yield break;
		}


		protected override void InternalKill()
		{
			for ( int i = 0; i < winlineSlots.Count; i++ )
			{
				winlineSlots[ i ].ResetAnimation(  );

				winlineSlots[ i ].OffsetSortingOrder( 0 );


				if ( slotFrames[ i ].gameObject.activeSelf )
				{
					slotFrames[ i ].SetVisible( false );
				}
			}

			prizeText.gameObject.SetActive( false );
			StopAnimation();
		}

		#endregion

		#region Line Animation Calls

		
		
		/// <summary>
		/// Starts the winningLine animation
		/// </summary>
		public virtual void PlayAnimation()
		{
			// Stopping first rewinds to time 0, so each play starts from the beginning even
			// mid-playback.
			StopAnimation();

			pDirector.Play();
			pDirector.SetSpeed(1);
		}

		/// <summary>
		/// Stops the winningLine animation
		/// </summary>
		public virtual void StopAnimation()
		{
			// Evaluating at time 0 before Stop applies the timeline's first frame to its bound
			// objects.
			pDirector.time = 0;
			pDirector.Evaluate(  );
			
			pDirector.Stop(  );
		}
		
		
		#endregion
	}
}
