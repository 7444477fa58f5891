/*
 * Drives one sprite slot symbol on a grid. On Awake it caches its material, its animation
 * controller and its resting position. It then runs pooled reveal-in and reveal-out animations to
 * appear and hide, and plays idle or trigger sprite animations for its symbol type. ResetAnimation
 * stops and returns any running reveal to its pool and restores the resting pose, so Hide and
 * AppearRaw always start clean.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace DoubleEagle
{
    public class DE_GridSlotSymbolBase : SpriteSlotSymbolBase
    {
        [HideInInspector]
        public SlotSymbolAnimationBehaviour revealInAnimationBehaviour;
        [HideInInspector]
        public SlotSymbolAnimationBehaviour revealOutAnimationBehaviour;

        public event Action<float> OnSymbolTriggerAnimationUpdate;

        public Vector3 defaultRenderLocalPosition { get; protected set; }

        /// <summary>
        /// Taken from sharedMaterial, so blur values written here reach every renderer that uses
        /// the same material.
        /// </summary>
        protected Material symbolMaterial;
        protected int motionBlurPropertyID;


        protected SlotSymbolAnimation revealInAnimation;
        protected SlotSymbolAnimation revealOutAnimation;


        protected SpriteAnimationController spriteAnimationController;

        protected IDDescriptor idleIDDescriptor = new IDDescriptor("idle");
        protected IDDescriptor triggerIDDescriptor = new IDDescriptor("trigger");
        protected IDDescriptor idleTriggeredIDDescriptor = new IDDescriptor("idleTriggered");

        private int lastAnimationState;

  

        protected override void Awake()
        {
            base.Awake();

            spriteAnimationController = GetComponent<SpriteAnimationController>();

            symbolMaterial = render.sharedMaterial;

            motionBlurPropertyID = Shader.PropertyToID("_Amount");
        

            SetMotionBlurAmount(0f);

            // Captured after base setup; ResetAnimation and both reveal animations treat this as
            // the rest position.
            defaultRenderLocalPosition = render.transform.localPosition;
        }

        public override void SetSymbol(SymbolType type)
        {
            base.SetSymbol(type);
       
            spriteAnimationController.SetAnimation(idleIDDescriptor.idHash, SymbolTypeMapper.GetHashFromType(Symbol));
            lastAnimationState = idleIDDescriptor.idHash;
        }

        public override void Appear(bool immediate = false)
        {
            // A fresh pooled instance is taken on each call and kept in revealInAnimation so
            // ResetAnimation can stop and release it.
            revealInAnimation = revealInAnimationBehaviour.GetAnimation();
            revealInAnimation.Play(this);       
        }

        public virtual void OnSymbolLanded()
        {
        }

        /// <summary>
        /// Raises the same begin and end events as an animated appear, but only snaps to the
        /// resting pose in between.
        /// </summary>
        public override void AppearRaw()
        {
            InvokeOnAppearBeginEvent();
            ResetAnimation();
            InvokeOnAppearEndEvent();
        }

        public override void Hide()
        {
            // Resetting first stops and releases any reveal still running, so only one animation
            // moves the render at a time.
            ResetAnimation();

            revealOutAnimation = revealOutAnimationBehaviour.GetAnimation();
            revealOutAnimation.Play(this);
        }

        public void HideRaw()
        {
            ResetAnimation();
            // Alpha zero hides the symbol at once with no animation; position, scale and the end
            // of any reveal are already reset.
            color = new Color(1, 1, 1, 0);
        }
        public void SetMotionBlurAmount(float amount)
        {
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

            // Each animation is stopped, returned to its pool and nulled, so a second reset does
            // not release it twice.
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
        /// Plays the trigger clip for the current symbol, forwards progress through
        /// OnSymbolTriggerAnimationUpdate and raises the trigger end event on completion.
        /// </summary>
        public void TriggerAnimation(int loops)
        {
            InvokeOnTriggerBeginEvent();
            lastAnimationState = triggerIDDescriptor.idHash;
            spriteAnimationController.Play(triggerIDDescriptor.idHash, GetSymbolHash(), 1, false, loops, null, null,
                 () => 
                 {
                    // On completion, every symbol except Basic and MegaMoney is rewound to its
                    // first frame; externalControlled is set only around SetNormalizedTime and
                    // then cleared.
                    if (Symbol != SymbolType.Basic && Symbol != SymbolType.MegaMoney)
                    {
                        spriteAnimationController.externalControlled = true;
                        spriteAnimationController.SetNormalizedTime(0f);
                        spriteAnimationController.externalControlled = false;
                    }

                    InvokeOnTriggerEndEvent();
                },
                Singleton<AbstractGameController>.Instance,
                (result) =>
                {
                    OnSymbolTriggerAnimationUpdate?.Invoke(result.Item1);
                }

            );
        }

        /// <summary>
        /// Subclasses can override this to pick a different animation set than the one mapped from
        /// Symbol.
        /// </summary>
        protected virtual int GetSymbolHash()
        {
            return SymbolTypeMapper.GetHashFromType(Symbol);
        }

        private void OnApplicationQuit()
        {
            // In the editor, changes to a shared material stay on the asset, so blur is zeroed
            // when the application quits.
            SetMotionBlurAmount(0);
        }
    }
}
