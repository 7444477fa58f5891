/*
 * Shows a super symbol over the grid. SuperSymbolRoutine finds the holder for the symbol and asks
 * it for the small, medium or large slot matching an event size of 3, 4 or 5, placed by first
 * column. The slot appears, is triggered 0.2 seconds later, and the callback runs 0.5 seconds
 * after that. If no holder or slot fits, a warning is logged and the callback runs at once, so
 * every path through the routine invokes it. HideSuperSymbols hides the last slot the routine
 * stored. RTR_SuperSymbolData carries the parsed coordinates and symbol, and GetFirstCollumn gives
 * the leftmost column used for placement.
 */
using System;
using System.Collections;
using Grid.OldModularGrid;
using System.Collections.Generic;
using com.telbeno.common.log;
using Games.RTR2._Scripts.Grid;
using UnityEngine;

namespace Games.RTR2._Scripts
{
    public class RTR_SuperSymbolController : MonoBehaviour
    {
        protected static readonly ILog log = LoggerFactory.getLogger(typeof(RTR_SuperSymbolController));
        [SerializeField]
        List<SuperSymbolGridSlotHolder> slotsHolder = new List<SuperSymbolGridSlotHolder>();

        private RTR_SuperSymbolGridSlot currentSlot;

        public IEnumerator SuperSymbolRoutine(int eventSize, int firstCollumn, SymbolType symbol, Action callback = null)
        {
            // Find returns the first holder whose symbol matches, so later holders for the same
            // symbol are never used.
            SuperSymbolGridSlotHolder currentSlotHolder = slotsHolder.Find(x => x.symbolType == symbol);
            if (currentSlotHolder == null)
            {
                log.PLAYER_WARNING(GameLogCategory.GAME, $"Holder null with especifications size {eventSize} column{firstCollumn} symbol{symbol}, executing fallback");

                callback?.Invoke();
                yield break;
            }
            
            currentSlot = currentSlotHolder.GetSlotByEventSizeAndSetOnPosition(eventSize, firstCollumn);
            
            if (currentSlot == null)
            {
                log.PLAYER_WARNING(GameLogCategory.GAME, $"Current slot null with especifications size {eventSize} column{firstCollumn} symbol{symbol}, executing fallback");

                callback?.Invoke();
                yield break;
            }

            currentSlot.Appear();
            // Example timing: appear at 0, trigger at 0.2 seconds, callback at 0.7 seconds.
            yield return new WaitForSeconds(0.2f);
            currentSlot.Trigger();

            yield return new WaitForSeconds( 0.5f );
            
            callback?.Invoke();
        }

        public void HideSuperSymbols()
        { 
            // Only the slot stored by the latest routine run is hidden.
            if (currentSlot != null)
            {
                currentSlot.Hide();
            }
         }
    }
    
    /// <summary>
    /// Serializable so holders can be set up as a list in the Unity inspector. Each holder has
    /// three slot sizes and the local positions used to place them.
    /// </summary>
    [Serializable]
    public class SuperSymbolGridSlotHolder
    {
        public SymbolType symbolType;
        public RTR_SuperSymbolGridSlot smallGridSlot;
        public RTR_SuperSymbolGridSlot mediumGridSlot;
        public RTR_SuperSymbolGridSlot largeGridSlot;
        public Vector3 smallGridSlotLeftPosition;
        public Vector3 smallGridSlotCenterPosition;
        public Vector3 smallGridSlotRightPosition;
        public Vector3 mediumGridSlotLeftPosition;
        public Vector3 mediumGridSlotRightPosition;
        
        /// <summary>
        /// Size 3 places the small slot at the left for column 0, the center for column 1 and the
        /// right for any other column; for example, column 2 goes right. Size 4 places the medium
        /// slot left for column 0 and right otherwise. Size 5 returns the large slot without moving
        /// it, and any other size returns null.
        /// </summary>
        public RTR_SuperSymbolGridSlot GetSlotByEventSizeAndSetOnPosition(int eventSize, int firstColumn)
        {
            if (eventSize == 3)
            {
                if (firstColumn == 0)
                {
                    smallGridSlot.SlotSymbol.gameObject.transform.localPosition = smallGridSlotLeftPosition;
                }
                else if (firstColumn == 1)
                {
                    smallGridSlot.SlotSymbol.gameObject.transform.localPosition = smallGridSlotCenterPosition;
                }
                else
                {
                    smallGridSlot.SlotSymbol.gameObject.transform.localPosition = smallGridSlotRightPosition;
                }
                
                return smallGridSlot;
            }
            else if (eventSize == 4)
            {
                if (firstColumn == 0)
                {
                    mediumGridSlot.SlotSymbol.gameObject.transform.localPosition = mediumGridSlotLeftPosition;
                }
                else
                {
                    mediumGridSlot.SlotSymbol.gameObject.transform.localPosition = mediumGridSlotRightPosition;
                }

                return mediumGridSlot;
            }
            else if ( eventSize == 5 )
            {
                return largeGridSlot;
            }

            return null;
        }
    }

    public class RTR_SuperSymbolData
    {
        public List<Vector2Int> coordsList = new List<Vector2Int>();

        public SymbolType symbol;

        /// <summary>
        /// Returns the smallest x among the coordinates, using -1 as "not yet set". For example,
        /// (2,0), (1,1) and (3,2) give 1; an empty list gives 0.
        /// </summary>
        public int GetFirstCollumn()
        {
            int firstCol = -1;
            
            for ( int i = 0; i < this.coordsList.Count; i++ )
            {
                if ( firstCol == -1 )
                {
                    firstCol = this.coordsList[i].x;
                }
                else if ( this.coordsList[i].x < firstCol )
                {
                    firstCol = this.coordsList[i].x;
                }
            }

            if (firstCol == -1 )
            {
                firstCol = 0;
            }

            return firstCol;
        }
    }
}
