/*
 * Places a frame sprite on a grid slot and toggles it with forceRenderingOff, so hiding it keeps
 * the object active.
 */
using UnityEngine;


namespace ELNEVIA
{
	public class ELNEVIA_FrameGridSlotBehaviour : MonoBehaviour
	{
		[SerializeField] private SpriteRenderer frameSpriteRenderer;
		public ELNEVIA_GridSlotBase slotRef { get; private set; }


		/// <summary>
		/// A null slot keeps the earlier reference and position, but the frame is still hidden and
		/// activated.
		/// </summary>
		public void Setup(ELNEVIA_GridSlotBase slotRef)
		{
			if (slotRef != null)
			{
				this.slotRef = slotRef;
				transform.position = slotRef.transform.position;
			}

			SetVisible(false);
			gameObject.SetActive(true);
		}

		public void SetVisible(bool visible)
		{
			frameSpriteRenderer.forceRenderingOff = !visible;
		}
	}
}
