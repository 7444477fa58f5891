/*
 * Holds a single integer prize, with no behaviour.
 */
using com.telbeno.cabinet.network;
using NaughtyAttributes;
using SlotsGame.Utility;
using UnityEngine;

namespace SlotsGame.SharedResources
{
    public class InstantWinData
    {
        public int prize;
    }
}
