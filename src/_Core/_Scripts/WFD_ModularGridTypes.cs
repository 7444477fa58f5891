using System.Collections.Generic;
using UnityEngine;

namespace _Core._Scripts
{
    /// <summary>
    /// State of the grid
    /// </summary>
    public enum GridState
    {
        /// <summary>
        /// Grid has not played
        /// </summary>
        None,

        /// <summary>
        /// Anticipation is in progress
        /// </summary>
        Anticipation,

        /// <summary>
        /// Reveal is in progress
        /// </summary>
        Reveal,

        /// <summary>
        /// Collection is in Progress
        /// </summary>
        Collect,

        /// <summary>
        /// WinLineAnimation is in progress
        /// </summary>
        WinLine,

        /// <summary>
        /// Adding prize is in progress
        /// </summary>
        Prize,

        /// <summary>
        /// The teleprompter returns early for this state and the next one, so they never reset its
        /// idle timer.
        /// </summary>
        WinLineLoop,

        WaitingWinLineLoopFinish,

        /// <summary>
        /// Substitution step is in progress
        /// </summary>
        Substitution,

        /// <summary>
        /// Symbols fall into place; the collector step sets up as on Reveal
        /// </summary>
        Tumble,

        /// <summary>
        /// The grid waits for the next spin; the dragon treasure bonus waits for it as for the
        /// win line loop's wait
        /// </summary>
        WaitingToPlayNewSpin
    }
    
    /// <summary>
    /// New values should go at the end. Inserting one shifts the integer value of every later
    /// member.
    /// </summary>
    public enum RevealEventKind
    {
        /// <summary>
        /// None is the zero value, so an unset field reads as None.
        /// </summary>
        None,
        Hide,
        Show,
        Expectation
    }

    /// <summary>
    /// Struct for the info needed to create a new win line
    /// </summary>
    public struct WinLineConfig
    {
        /// <summary>
        /// WinLine prize
        /// </summary>
        public int prize;
        
        /// <summary>
        /// WinLine slotIndexes
        /// </summary>
        public List<int> slotIndexes;
        
        /// <summary>
        /// Target position for the WinLine's WildExpandAnimation
        /// </summary>
        public List<Vector2> targetPositions;
    }
}
