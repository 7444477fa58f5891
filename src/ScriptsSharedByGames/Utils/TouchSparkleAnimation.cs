/*
 * Plays a particle effect while the left mouse button is held and makes a UI object follow the
 * pointer. Screen coordinates are converted into the canvas's local space through the given
 * camera.
 */
using UnityEngine;

namespace ScriptsSharedByGames.Utils
{
	public class TouchSparkleAnimation : MonoBehaviour
	{
		[SerializeField] private RectTransform m_CanvasRectTransform;
		[SerializeField] private RectTransform m_VFXObject;
		[SerializeField] private Camera m_Camera;
		[SerializeField] private ParticleSystem m_ParticleSystem;
		private bool touchEnabled = false;
		private Vector2 m_Offset = Vector2.zero;

		// Update is called once per frame
		private void Update()
		{
			if (Input.GetMouseButtonDown(0) && !touchEnabled)
			{
				m_ParticleSystem.Play();
				m_VFXObject.anchoredPosition = GetMousePos();
				touchEnabled = true;
				// The object was just placed at the pointer with that frame's mouse position, so
				// this offset comes out as zero and the object tracks the pointer exactly.
				m_Offset = m_VFXObject.anchoredPosition - GetMousePos();
			}

			if (Input.GetMouseButtonUp(0))
			{
				m_ParticleSystem.Stop();
				touchEnabled = false;
			}

			if (touchEnabled)
			{
				m_VFXObject.anchoredPosition = GetMousePos() + m_Offset;
			}
		}

		private Vector2 GetMousePos()
		{
			RectTransformUtility.ScreenPointToLocalPointInRectangle(m_CanvasRectTransform, Input.mousePosition, m_Camera, out Vector2 localPoint);
			return localPoint;
		}
	}
}
