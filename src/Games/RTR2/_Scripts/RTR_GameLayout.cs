/*
 * Game layout for this title. After base setup it takes the RTR_Grid from the controller, whose
 * reveal-end event triggers a game recall, and it plays a coin shower whenever the win text shows
 * an amount.
 */
using System;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_GameLayout : GameLayout
    {
        [SerializeField] private ParticleSystem m_CoinShowerWinLine;
        [SerializeField] private RTR_Grid m_BaseGameGrid;

        protected override void Start()
        {
            base.Start();
            // Replaces any serialized value with the controller's grid.
            m_BaseGameGrid = gameController.GetGrid<RTR_Grid>();
            m_BaseGameGrid.OnRevealSymbolsInEndedEvent += BaseGameGrid_OnRevealSymbolsInEndedEvent;

            void BaseGameGrid_OnRevealSymbolsInEndedEvent()
            {
                Singleton<AbstractGameController>.Instance.TakeGameRecall("Reveal Ended");
            }
        }

        protected override void SetWinOutputText(string text)
        {
            base.SetWinOutputText(text);
            // Only the exact text "R$ 0,00" counts as zero; empty text plays nothing either.
            if (text != String.Empty)
            {
                if (text != "R$ 0,00")
                {
                    m_CoinShowerWinLine.Play();
                }
            }
        }
    }
}
