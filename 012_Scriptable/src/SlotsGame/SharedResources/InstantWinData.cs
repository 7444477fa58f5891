using com.telbeno.cabinet.network;
using ISlotsGame.SharedResources;
using NaughtyAttributes;
using SlotsGame.Settings;
using SlotsGame.Tools;
using SlotsGame.Utility;
using UnityEngine;

namespace SlotsGame.SharedResources
{
    /// <summary>
    /// Holds only a prize amount. No unit is defined here.
    /// </summary>
    public class InstantWinData
    {
        public int prize;
    }
}
