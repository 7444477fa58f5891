using System.Collections.Generic;
using UnityEngine;
using PassKit.Pulltabs;
using SlotsGame.Tools;

namespace PassKit
{
    using Settings;
    using SlotsGame.SharedResources;

    /// <summary>
    /// Holds grid coordinates only. Nothing here fills or checks them.
    /// </summary>
    public class CollectablesData
    {
        public List<Vector2Int> coordsList;

    }
}
