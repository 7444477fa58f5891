/*
 * Serializable pairing of a name with its paytable elements.
 */
using System;
using UnityEngine;

namespace SlotsGame.SharedResources
{
    [Serializable]
    public class BonusElements
    {
        public string name;
        public PaytableElement[] paytableElements;
    }
}
