/*
 * Sprite symbol whose reveal-in and reveal-out animations are supplied per use through two
 * behaviour fields that the grid sets before Appear and Hide. ResetAnimation is the shared reset:
 * it stops running move, scale and colour coroutines, stops and releases both animations, and
 * restores position, scale and white colour. SetSymbol puts the sprite animation controller into
 * the idle state. TriggerAnimation plays the trigger state, and StopTriggerAnimation then rewinds
 * most symbols. A motion blur amount is written into the renderer's shared material.
 */
using System;
using com.telbeno.cabinet;
using QuavoVia.Pool;
using UnityEngine;
using UnityEngine.Serialization;

namespace Games.BF._Scripts
{
    public class BFGridSlotSymbolBase : SpriteSlotSymbolBase
    {
        [HideInInspector]
        public SlotSymbolAnimationBehaviour revealInAnimationBehaviour;
        [HideInInspector]
        public SlotSymbolAnimationBehaviour revealOutAnimationBehaviour;
        
        public Vector3 defaultRenderLocalPosition { get; protected set; }

        protected Material symbolMaterial;
        protected int motionBlurPropertyID;

        protected SlotSymbolAnimation revealInAnimation;
        protected SlotSymbolAnimation revealOutAnimation;
        
        [SerializeField] protected SpriteAnimationController spriteAnimationController;

        public event Action<float> OnSymbolTriggerAnimationUpdate;
        
        protected IDDescriptor idleIDDescriptor = new IDDescriptor("idle");
        protected IDDescriptor triggerIDDescriptor = new IDDescriptor("trigger");
        protected int lastAnimationState;

        protected override void Awake()
        {
            base.Awake();
            // sharedMaterial is the material asset shared by every renderer using it, so
            // SetMotionBlurAmount changes all of them at once, and in the editor the change
            // persists.
            symbolMaterial = render.sharedMaterial;
            motionBlurPropertyID = Shader.PropertyToID("_Amount");
            SetMotionBlurAmount(0);
            // Captured once so ResetAnimation can move the render back here.
            defaultRenderLocalPosition = render.transform.localPosition;
        }
        
        /// <summary>
        /// The idle state for the new symbol is recorded in lastAnimationState. The hash comes
        /// straight from SymbolTypeMapper, so a GetSymbolHash override affects only the trigger
        /// animation.
        /// </summary>
        public override void SetSymbol(SymbolType type)
        {
            base.SetSymbol(type);
            spriteAnimationController.SetAnimation(idleIDDescriptor.idHash,
                SymbolTypeMapper.GetHashFromType(Symbol), 0, false, 0, false);
            lastAnimationState = idleIDDescriptor.idHash;
        }
        
        /// <summary>
        /// immediate is ignored. revealInAnimationBehaviour must already be set, as BFGridBase does
        /// just before each Appear, or this throws.
        /// </summary>
        public override void Appear(bool immediate = false)
        {
            revealInAnimation = this.revealInAnimationBehaviour.GetAnimation();
            revealInAnimation.Play(this);
        }

        public virtual void OnSymbolLanded()
        {
            
        }

        /// <summary>
        /// Begin and end events fire back to back with no animation, so listeners such as the
        /// grid's column events see an instant appearance.
        /// </summary>
        public override void AppearRaw()
        {
            InvokeOnAppearBeginEvent();
            ResetAnimation();
            InvokeOnAppearEndEvent();
        }
        
        /// <summary>
        /// Resets first so any running reveal-in animation is stopped and released before the
        /// reveal-out starts.
        /// </summary>
        public override void Hide()
        {
            ResetAnimation();
            revealOutAnimation = revealOutAnimationBehaviour.GetAnimation();
            revealOutAnimation.Play(this);
        }

        public void HideRaw()
        {
            ResetAnimation();
            // Fully transparent white hides the symbol without deactivating its object.
            color = new Color(1,1,1,0);
        }

        public void SetMotionBlurAmount(float amount)
        {
            // The amount goes into the y component of the _Amount vector, and the other components
            // are zero.
            symbolMaterial.SetVector(motionBlurPropertyID, new Vector4(0, amount, 0, 0));
        }

        public override void ResetAnimation()
        {
            if(scaleToCoroutine != null)
                StopCoroutine(scaleToCoroutine);
            if(colorCoroutine != null)
                StopCoroutine(colorCoroutine);
            if(moveToCoroutine != null)
                StopCoroutine(moveToCoroutine);
            revealOutAnimation?.Stop(this);
            revealOutAnimation?.Release();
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

        /// <summary>
        /// loops is passed through to the controller, and StopTriggerAnimation is passed as a
        /// callback. Item1 of each update tuple is forwarded to OnSymbolTriggerAnimationUpdate.
        /// </summary>
        public void TriggerAnimation(int loops)
        {
            InvokeOnTriggerBeginEvent();
            lastAnimationState = triggerIDDescriptor.idHash;
            spriteAnimationController.Play(triggerIDDescriptor.idHash, GetSymbolHash(), 1f, false, loops, null, null,
                StopTriggerAnimation, Singleton<AbstractGameController>.Instance,
                (values) => OnSymbolTriggerAnimationUpdate?.Invoke(values.Item1));
        }

        protected virtual int GetSymbolHash()
        {
            return SymbolTypeMapper.GetHashFromType(Symbol);
        }

        private void StopTriggerAnimation()
        {
            // bonus and MULT2X keep their last trigger frame. Every other symbol is rewound to
            // time 0, with externalControlled set only during the rewind.
            switch (Symbol)
            {
                case SymbolType.bonus:
                case SymbolType.MULT2X:
                    break;
                default:
                    spriteAnimationController.externalControlled = true;
                    spriteAnimationController.SetNormalizedTime(0);
                    spriteAnimationController.externalControlled = false;
                    break;
            }

            // The trigger end event is raised for every symbol, after the rewind when there is
            // one.
            InvokeOnTriggerEndEvent();
        }

        //We need this function to reset shader values on exit, because it resets the values on disable
        private void OnApplicationQuit()
        {
            SetMotionBlurAmount(0);
        }
    }
}
