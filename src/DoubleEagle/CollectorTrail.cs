/*
 * Keeps one pooled trail's sprite renderer and timeline director together, and records its
 * position at Start so Reset can move it back there and deactivate it for reuse.
 */
using DG.Tweening;

using QuavoVia;

using NaughtyAttributes;

using UnityEngine;
using UnityEngine.Playables;

using _Core._Scripts.Utility;


using QuavoVia.Easing;


namespace DoubleEagle
{
	public class CollectorTrail : MonoBehaviour
	{
		#region Fields

		[Header( "Configuration" )]
		[SerializeField] public SpriteRenderer     spriteRenderer;
		[SerializeField] public PlayableDirector   playableDirector;

		#endregion


		#region Public Methods

		protected Vector3 initialPosition;

		protected virtual void Start()
		{
			initialPosition = transform.position;
		}

		public virtual void Reset()
		{
			transform.position = initialPosition;
			gameObject.SetActive( false );
		}

		#endregion
	}
}
