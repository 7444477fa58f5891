/*
 * A grid that widens its mask while revealed symbols are on screen and plays idle breaker
 * animations on randomly chosen slots. Start stores the mask's configured padding, and the two
 * reveal events switch between zero padding and that stored value.
 */
using System;
using _Core._Scripts;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;
using Random = UnityEngine.Random;
using UnityEngine.UI;

namespace Games.WFD2._Scripts
{
    public class WFD_Grid : WFD_ModularGrid
    {
        [field: SerializeField] public SymbolType SymbolForSubstitutionValues { get; private set; }

        [SerializeField] public RectMask2D mask;
        
        private WFD_GridSlot lastIdleBreakerPlayedSymbol;
        private Vector4 initMaskPadding;
        
        protected virtual void Start()
        {
            // Padding is zeroed once symbols have fully revealed and restored as soon as they
            // start leaving.
            OnRevealSymbolsInEndedEvent += ExpandMask;
            OnRevealSymbolsOutStartedEvent += ShrinkMask;
            initMaskPadding = mask.padding;
        }
        
        private void ExpandMask()
        {
            mask.padding = Vector4.zero;
        }

        private void ShrinkMask()
        {
            mask.padding = initMaskPadding;
        }
        
        public void PlayIdleBreaker()
        {
            bool hasIdleBreakerAnimation = false;
            // Picks a random slot, retrying up to 50 times until it finds one with an idle breaker
            // animation that is not the slot that played last.
            WFD_GridSlot randomSlot = slots.GetRandom() as WFD_GridSlot;
            hasIdleBreakerAnimation = randomSlot.SymbolHasIdleAnimationBreaker();

            int tries = 50;
            while ((!hasIdleBreakerAnimation || lastIdleBreakerPlayedSymbol == randomSlot) && tries > 0)
            {
                tries--;
                randomSlot = slots.GetRandom() as WFD_GridSlot;
                hasIdleBreakerAnimation = randomSlot.SymbolHasIdleAnimationBreaker();
            }

            lastIdleBreakerPlayedSymbol = randomSlot;
            // Plays on the last pick even if every try failed, so it may repeat a slot or pick one
            // without the animation.
            randomSlot.PlayIdleBreaker();
        }
    }
}
