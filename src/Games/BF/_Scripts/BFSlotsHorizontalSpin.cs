/*
 * Animates a row of grid slots that slides off to one side, swaps its symbols while off screen and
 * slides back in from the other side. Slots holding buffalo symbols are drawn white; once the row
 * is back, they are moved under a separate parent and raised a layer so they stay put. Other
 * symbols are tinted with the controller's dark colour. Setup, which SkipSpin also calls, puts
 * every slot back under the moving parent.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using ScriptsSharedByGames.Utils;
using UnityEngine;

namespace Games.BF._Scripts
{
    public class BFSlotsHorizontalSpin : MonoBehaviour
    {
        [SerializeField] private List<BFGridSlot> m_GridSlots = new List<BFGridSlot>();
        private const int SLOT_FRONT_LAYER = 43;
        private const int SLOT_DEFAULT_LAYER = 42;
        [SerializeField] private Transform m_GridSlotsParent;
        [SerializeField] private float m_OffscreenPosX;
        [SerializeField] private float m_OffscreenPosXRight;
        [SerializeField] private Transform m_StickiedBottomRowParent;
        private WaitForSeconds m_WaitForSpin;
        private float m_OnscreenPosX;
        [SerializeField] private float m_DisappearDuration = 0.75f;
        [SerializeField] private float m_AppearDuration = 0.75f;

        /// <summary>
        /// Holds whichever slide is running so SkipSpin can kill it.
        /// </summary>
        private DG.Tweening.Tweener m_Tweener;
        
        public List<BFGridSlot> HorizontalGridSlots => m_GridSlots;
        private static BFGameController GameController => AbstractGameController.Instance as BFGameController;

        private void Awake()
        {
            // The parent's starting x is taken as the on-screen position that both the spin and
            // the skip return to.
            m_OnscreenPosX = m_GridSlotsParent.localPosition.x;
            // Fixed wait of both slide durations, e.g. 0.75 + 0.75 = 1.5 s with the defaults.
            m_WaitForSpin = new WaitForSeconds(m_DisappearDuration + m_AppearDuration);
        }

        /// <summary>
        /// Assumes no more types than slots. Each slot gets the default layer and is reparented
        /// under the moving parent, undoing any earlier stick.
        /// </summary>
        public void Setup(SymbolType[] types)
        {
            for (var i = 0; i < types.Length; i++)
            {
                m_GridSlots[i].SetSortingOrder(SLOT_DEFAULT_LAYER);
                m_GridSlots[i].SetColor(types[i].In(GameController.BuffaloSymbols) ? Color.white : GameController.DarkColour);
                m_GridSlots[i].SetSymbol(types[i]);
                m_GridSlots[i].transform.parent = m_GridSlotsParent;
            }
        }

        public IEnumerator StartSpin(SymbolType[] types)
        {
            // The return slide is only created in this slide's completion callback, after the row
            // jumps to the right off-screen x and takes the new symbols out of view.
            m_Tweener = m_GridSlotsParent.DOLocalMoveX(m_OffscreenPosX, m_DisappearDuration).SetEase(Ease.Linear).OnComplete(() =>
            {
                m_Tweener?.Kill();
                m_Tweener = null;
                var localPosition = m_GridSlotsParent.localPosition;
                localPosition.x = m_OffscreenPosXRight;
                m_GridSlotsParent.localPosition = localPosition;
                
                
                for (var i = 0; i < types.Length; i++)
                {   
                    m_GridSlots[i].SetColor(types[i].In(GameController.BuffaloSymbols) ? Color.white : GameController.DarkColour);
                    m_GridSlots[i].SetSymbol(types[i]);
                }

                m_Tweener = m_GridSlotsParent.DOLocalMoveX(m_OnscreenPosX, m_AppearDuration).SetEase(Ease.Linear).OnComplete(() =>
                {
                    for (var i = 0; i < types.Length; i++)
                    {
                        if (!types[i].In(GameController.BuffaloSymbols))
                        {
                            continue;
                        }
                        
                        // Buffalo slots leave the moving parent here, so the next slide leaves
                        // them behind at the front layer.
                        m_GridSlots[i].transform.parent = m_StickiedBottomRowParent;
                        m_GridSlots[i].SetSortingOrder(SLOT_FRONT_LAYER);
                    }
                });
            });

            // The coroutine waits the summed durations rather than the tweens themselves.
            yield return m_WaitForSpin;
        }

        public void SkipSpin(SymbolType[] finalSymbols)
        {
            // Killing the tween skips its completion callbacks, so an interrupted spin neither
            // jumps right nor sticks slots. Setup then applies the final symbols at the on-screen
            // position.
            m_Tweener?.Kill();
            m_Tweener = null;
            var localPosition = m_GridSlotsParent.localPosition;
            localPosition.x = m_OnscreenPosX;
            m_GridSlotsParent.localPosition = localPosition;
            
            Setup(finalSymbols);
        }
    }
}
