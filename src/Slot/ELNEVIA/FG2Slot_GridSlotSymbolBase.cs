/*
 * Runs one grid slot symbol drawn by a sprite renderer. It keeps the renderer's resting local
 * position and writes a shader motion-blur value into the renderer's shared material. Appear and
 * Hide each take a fresh reveal-in or reveal-out motion from their assigned animation behaviour.
 * ResetAnimation stops and releases both motions and returns position, scale and colour to rest.
 * SetSymbol shows the idle animation for the new type. TriggerAnimation plays the trigger
 * animation, reports progress through OnSymbolTriggerAnimationUpdate and, when it ends, rewinds
 * most symbols to their first frame before raising the trigger-end event.
 */
using QuavoVia.Easing;
using QuavoVia.Pool;
using Spine.Unity;
using System;
using UnityEngine;
using UnityEngine.Playables;

namespace Slot.ELNEVIA
{
    public class FG2Slot_GridSlotSymbolBase : SpriteSlotSymbolBase
    {
        [HideInInspector]
        public SlotSymbolAnimationBehaviour revealInAnimationBehaviour;
        [HideInInspector]
        public SlotSymbolAnimationBehaviour revealOutAnimationBehaviour;

        public Vector3 defaultRenderLocalPosition { get; protected set; }

        protected Material symbolMaterial;
        protected int motionBlurPropertyID;

        // Animations
        protected SlotSymbolAnimation revealInAnimation;
        protected SlotSymbolAnimation revealOutAnimation;

        protected IDDescriptor idleIDDescriptor = new("idle");
        protected IDDescriptor triggerIDDescriptor = new("trigger");
        protected IDDescriptor idleTriggeredIDDescriptor = new("idleTriggered");

        protected SpriteAnimationController spriteAnimationController;
        private int lastAnimationState;

        public event System.Action<float> OnSymbolTriggerAnimationUpdate;

        // UNITY METHODS --------------------------------------------------------
        //-----------------------------------------------------------------------
        protected override void Awake()
        {
            base.Awake();
            spriteAnimationController = GetComponent<SpriteAnimationController>();
            // The shared material is used, so a blur value set here reaches every renderer that
            // shares this material, not only this symbol.
            symbolMaterial = render.sharedMaterial;

            // The property ID is looked up once here; SetMotionBlurAmount needs it, so it must not
            // be called before Awake.
            motionBlurPropertyID = Shader.PropertyToID("_Amount");
            // Starts with zero blur, since the shared material can still hold a value written
            // earlier.
            SetMotionBlurAmount(0f);

            // This resting position is captured after base Awake; the reveal motions start from it
            // and both Stop paths and ResetAnimation return to it.
            defaultRenderLocalPosition = render.transform.localPosition;
        }

        // PUBLIC METHODS -----------------------------------------------------
        //-----------------------------------------------------------------------
        public override void SetSymbol(SymbolType type)
        {
            base.SetSymbol(type);

            // Idle animation for the new symbol type, selected through the type-to-hash mapper.
            spriteAnimationController.SetAnimation(idleIDDescriptor.idHash, SymbolTypeMapper.GetHashFromType(Symbol), 0, false);
            lastAnimationState = idleIDDescriptor.idHash;
        }

        public override void Appear(bool immediate = false)
        {
            // Each Appear takes a new instance from the behaviour, and ResetAnimation later stops
            // and releases it.
            revealInAnimation = revealInAnimationBehaviour.GetAnimation();
            revealInAnimation.Play(this);
        }

        public virtual void OnSymbolLanded()
        {
        }

        public override void AppearRaw()
        {
            InvokeOnAppearBeginEvent();
            // Begin and end events fire back to back, with the symbol reset to rest and full white
            // in between.
            ResetAnimation();
            // symbol is already visible without any animation
            InvokeOnAppearEndEvent();
        }

        public override void Hide()
        {
            // Resetting first stops and releases any running reveal-in, so the reveal-out always
            // starts from the resting position.
            ResetAnimation();
            revealOutAnimation = revealOutAnimationBehaviour.GetAnimation();
            revealOutAnimation.Play(this);
        }

        public void HideRaw()
        {
            ResetAnimation();
            // White with zero alpha hides the symbol instantly, with position and scale already at
            // rest.
            color = new Color(1.0f, 1.0f, 1.0f, 0f);
        }

        public void SetMotionBlurAmount(float amount)
        {
            // The amount goes in the y component, with the other three left at zero.
            symbolMaterial.SetVector(motionBlurPropertyID, new Vector4(0, amount, 0, 0));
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

            // Stop runs before Release so each motion clears blur and position before its instance
            // goes back to the pool; nulling the field keeps a second call from releasing the same
            // instance again.
            revealOutAnimation?.Stop(this);
            revealOutAnimation?.Release();
            revealOutAnimation = null;

            revealInAnimation?.Stop(this);
            revealInAnimation?.Release();
            revealInAnimation = null;

            // After the motions are gone, position, scale and colour return to their defaults.
            localPosition = defaultRenderLocalPosition;
            scale = defaultRenderScale;
            color = Color.white;
        }

        public override void TriggerAnimation()
        {
            // Zero loops.
            TriggerAnimation(0);
        }

        public void TriggerAnimation(int loops)
        {
            InvokeOnTriggerBeginEvent();

            lastAnimationState = triggerIDDescriptor.idHash;
            // onUpdate hands the first item of the progress result to listeners; onEnd runs
            // HookAnimationCompleted.
            spriteAnimationController.Play(triggerIDDescriptor.idHash, GetSymbolHash(), loops: loops, onEnd: HookAnimationCompleted, host: Singleton<AbstractGameController>.Instance, onUpdate: (result) =>
            {
                OnSymbolTriggerAnimationUpdate?.Invoke(result.Item1);
            });
        }

        /// <summary>
        /// Subclasses may override this to use another hash for the trigger animation.
        /// </summary>
        protected virtual int GetSymbolHash()
        {
            return SymbolTypeMapper.GetHashFromType(Symbol);
        }

        private void OnApplicationQuit()
        {
            SetMotionBlurAmount(0f);
        }

        private void HookAnimationCompleted()
        {
            // Every symbol except JackpotTrigger and M is rewound to normalized time 0, with
            // externalControlled set only around that call; those two keep the frame the animation
            // ended on.
            if (Symbol != SymbolType.JackpotTrigger && Symbol != SymbolType.M)
            {
                spriteAnimationController.externalControlled = true;
                spriteAnimationController.SetNormalizedTime(0);
                spriteAnimationController.externalControlled = false;
            }

            // The trigger-end event is raised for every symbol, rewound or not.
            InvokeOnTriggerEndEvent();
        }
    }
}
