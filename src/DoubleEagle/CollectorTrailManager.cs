/*
 * Animates collect effects with a pool of trails. StartTrail polls GetAvailableTrail each frame
 * until one is free. MoveTrail then enables that trail, plays its timeline, and flies it from
 * start to end along the position and scale curves over collectDuration. It then calls
 * onEndAction, resets the trail and returns it to availableTrails. Until Start builds the pool,
 * StartTrail keeps waiting.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using QuavoVia;

using NaughtyAttributes;

using UnityEngine;
using UnityEngine.Playables;

using _Core._Scripts.Utility;


using QuavoVia.Easing;


namespace DoubleEagle
{
	public class CollectorTrailManager : MonoBehaviour
	{
		#region Fields

		[Header( "Configuration" )]
		[SerializeField] protected List<CollectorTrail> trails;

		[SerializeField] protected AnimationCurve positionCollectCurve;
		[SerializeField] protected AnimationCurve scaleCollectCurve;
		[SerializeField] protected float          collectDuration    = 1f;

		/// <summary>
		/// Called when the collector object start it's movement from the source slot to the target position
		/// </summary>
		public event Action OnCollectorMoveStartEvent;
		/// <summary>
		/// Called when the collector object ends it's movement to the target position
		/// </summary>
		public event Action OnCollectorMoveEndEvent;

		protected List<CollectorTrail> availableTrails;

		#endregion

		#region MonoBehaviour Events

		protected virtual void Start()
		{
			// The copy lets the pool remove trails while the serialized list stays intact, so
			// HideTrails still reaches every trail, including those in flight.
			availableTrails = new List<CollectorTrail>( trails );
			
			_ = Singleton<AbstractGameController>.InstanceAs<DE_GameController>(  ).bonuses[0];
		}

		#endregion

		#region Public Methods

		public virtual IEnumerator StartTrail( Vector3 startPosition, Vector3 endPosition, Action<CollectorTrail> onEndAction )
		{
			CollectorTrail availableTrail = GetAvailableTrail(  );
			// When every trail is busy, this waits one frame per try, with no timeout, until a
			// MoveTrail returns one to the pool.
			while ( availableTrail == null )
			{
				yield return null;
				availableTrail = GetAvailableTrail(  );
			}
			yield return MoveTrail( availableTrail, startPosition, endPosition, onEndAction );
		}

		#endregion


		#region Protected Methods

		protected virtual IEnumerator MoveTrail( CollectorTrail trail, Vector3 startPosition, Vector3 endPosition, Action<CollectorTrail> onEndAction )
		{
			trail.spriteRenderer.forceRenderingOff = false;
			trail.gameObject.SetActive( true );
			trail.spriteRenderer.SetAlpha( 1f );
			trail.spriteRenderer.sortingOrder = 50;
			
			trail.playableDirector.Play();
			// The normalized value runs linearly from 0 to 1, and the curves reshape it.
			// LerpUnclamped lets curve values outside 0..1 overshoot: a value of 1.2 lands 20%
			// past endPosition.
			yield return CoroutineUtility.FloatRoutine( 0f, 1f, collectDuration, EaseStyle.Linear, onUpdate =>
			{
				trail.spriteRenderer.transform.position = Vector3.LerpUnclamped( startPosition, endPosition, positionCollectCurve.Evaluate( onUpdate.value ) );

				trail.spriteRenderer.transform.localScale = Vector3.LerpUnclamped( Vector3.zero, Vector3.one, scaleCollectCurve.Evaluate( onUpdate.value ) );
			} );
			// Zeroes the sprite's local position so the next use starts from its parent's origin.
			trail.spriteRenderer.transform.localPosition = Vector3.zero;

			onEndAction?.Invoke( trail );
			trail.Reset();

			availableTrails.Add( trail );
		}

		protected CollectorTrail GetAvailableTrail()
		{
			if ( availableTrails == null || availableTrails.Count == 0) return null;

			CollectorTrail collectorTrail = availableTrails[ 0 ]; 
			availableTrails.Remove( collectorTrail );

			return collectorTrail;
		}

		public void HideTrails( )
		{
			foreach (CollectorTrail collectorTrail in trails)
			{
				collectorTrail.spriteRenderer.forceRenderingOff = true;
			}
		}

		#endregion
	}
}
