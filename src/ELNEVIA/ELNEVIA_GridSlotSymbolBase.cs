/*
 * Wraps one slot's sprite symbol: it picks idle and trigger clips through the sprite animation
 * controller, plays the reveal-in and reveal-out animations that the grid assigns before Appear
 * and Hide, and drives a motion-blur value on the renderer's material. ResetAnimation is the
 * common cleanup: it stops coroutines, releases both reveal animations and restores position,
 * scale and colour.
 */
using UnityEngine;

namespace ELNEVIA
{
	public class ELNEVIA_GridSlotSymbolBase : SpriteSlotSymbolBase
	{
		/// <summary>
		/// Must be set before Appear or Hide, which use them without a null check.
		/// </summary>
		[HideInInspector] public SlotSymbolAnimationBehaviour revealInAnimationBehaviour = null;
		[HideInInspector] public SlotSymbolAnimationBehaviour revealOutAnimationBehaviour = null;
		protected IDDescriptor idleIDDescriptor = new IDDescriptor("idle");
		protected IDDescriptor triggerIDDescriptor = new IDDescriptor("trigger");
		protected IDDescriptor idleTriggeredIDDescriptor = new IDDescriptor("idleTriggered");

		public event System.Action<float> OnSymbolTriggerAnimationUpdate;
		public Vector3 defaultRenderLocalPosition { get; protected set; }

		protected Material symbolMaterial;
		protected int motionBlurPropertyID;
		protected SlotSymbolAnimation revealInAnimation;
		protected SlotSymbolAnimation revealOutAnimation;
		protected SpriteAnimationController spriteAnimationController;
		
		private int lastAnimationState;

		protected override void Awake()
		{
			base.Awake();

			spriteAnimationController = GetComponent<SpriteAnimationController>();
			// sharedMaterial is shared by every renderer that uses it, so a blur amount set on one
			// symbol shows on all of them; OnApplicationQuit sets it back to 0.
			symbolMaterial = render.sharedMaterial;
			motionBlurPropertyID = Shader.PropertyToID("_Amount");
			SetMotionBlurAmount(0f);
			defaultRenderLocalPosition = this.render.transform.localPosition;
		}
		public override void SetSymbol(SymbolType type)
		{
			base.SetSymbol(type);

			spriteAnimationController.SetAnimation(idleIDDescriptor.idHash, SymbolTypeMapper.GetHashFromType(Symbol), 0, false);
			lastAnimationState = idleIDDescriptor.idHash;
		}

		public override void Appear(bool immediate = false)
		{
			revealInAnimation = revealInAnimationBehaviour.GetAnimation();
			revealInAnimation.Play(this);
		}

		public virtual void OnSymbolLanded()
		{
		}

		public override void AppearRaw()
		{
			// Raises begin and end around a reset, so listeners such as the grid's column events
			// still fire when no animation plays.
			InvokeOnAppearBeginEvent();
			ResetAnimation();
			InvokeOnAppearEndEvent();
		}
		public override void Hide()
		{
			// Reset first so any reveal-in still running is stopped and released before the
			// reveal-out animation takes over.
			ResetAnimation();

			revealOutAnimation = revealOutAnimationBehaviour.GetAnimation();
			revealOutAnimation.Play(this);
		}

		public void HideRaw()
		{
			ResetAnimation();
			color = new Color(1, 1, 1, 0);
		}

		public void SetMotionBlurAmount(float amount)
		{
			// The amount goes into the y component of the _Amount vector; x, z and w stay 0.
			symbolMaterial.SetVector(motionBlurPropertyID, new Vector4(0f, amount, 0f, 0f));
		}

		public override void ResetAnimation()
		{
			if (scaleToCoroutine != null)
			{
				StopCoroutine(scaleToCoroutine);
			}
			if (colorCoroutine != null)
			{
				StopCoroutine(colorCoroutine);
			}
			if (moveToCoroutine != null)
			{
				StopCoroutine(moveToCoroutine);
			}

			// Each animation is stopped, released and dropped, so a second reset finds null and
			// skips it.
			revealOutAnimation?.Stop(this);
			revealOutAnimation?.Release() ;
			revealOutAnimation = null;
			
			revealInAnimation?.Stop(this);
			revealInAnimation?.Release();
			revealInAnimation = null;

			localPosition = defaultRenderLocalPosition;
			scale = defaultRenderScale;
			color = Color.white;
		}

		public override void TriggerAnimation()
		{
			TriggerAnimation(0);
		}
		public void TriggerAnimation(int loops)
		{
			InvokeOnTriggerBeginEvent();

			lastAnimationState = triggerIDDescriptor.idHash;

			spriteAnimationController.Play(triggerIDDescriptor.idHash, GetSymbolHash(), 1f, false, loops, null, null, () =>
			{
				// After the trigger clip ends, every symbol other than JackpotTrigger and M is
				// rewound to its first frame, with externalControlled set around the call and
				// cleared again; then the end event is raised.
				if (Symbol != SymbolType.JackpotTrigger && Symbol != SymbolType.M)
				{
					spriteAnimationController.externalControlled = true;
					spriteAnimationController.SetNormalizedTime(0f);
					spriteAnimationController.externalControlled = false;
				}

				InvokeOnTriggerEndEvent();
			}, Singleton<AbstractGameController>.Instance, onUpdateResult =>
			 {
				 OnSymbolTriggerAnimationUpdate?.Invoke(onUpdateResult.Item1);
			 });
		}

		protected virtual int GetSymbolHash()
		{
			return SymbolTypeMapper.GetHashFromType(Symbol);
		}

		private void OnApplicationQuit()
		{
			SetMotionBlurAmount(0f);
		}
	}
}
