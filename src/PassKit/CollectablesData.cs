/*
 * Carries one public list of integer grid coordinates, with no behaviour.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PassKit
{
    using SlotsGame.SharedResources;

    public class CollectablesData
    {
        public List<Vector2Int> coordsList;

    }
}
