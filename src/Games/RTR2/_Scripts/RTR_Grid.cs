/*
 * Adds super-symbol reading to the modular grid, using the raw gameplay data of the current
 * result. HasSuperSymbol checks for a "super_symbol_events" entry. GetSuperSymbolData parses only
 * the first event in that list into zero-based grid coordinates and a symbol type, and returns
 * null when there is no such entry.
 */
using System;
using System.Collections.Generic;
using com.telbeno.common.log;
using Grid.OldModularGrid;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = System.Random;

namespace Games.RTR2._Scripts
{
    public class RTR_Grid : ModularGrid
    {
        public bool HasSuperSymbol
        {
            get
            {
                return currentData?.gameplayRawData != null && currentData.gameplayRawData.ContainsKey("super_symbol_events");
            }
        }

        public RTR_SuperSymbolData GetSuperSymbolData()
        {
            if (!HasSuperSymbol)
            {
                return null;
            }
            
            List<object> superSymbols = currentData.gameplayRawData["super_symbol_events"] as List<object>;
            
            // Only the first event in the list is read; any later events are ignored.
            return ParseSuperSymbols(superSymbols[0] as Dictionary<string, object>);
        }

        private RTR_SuperSymbolData ParseSuperSymbols(Dictionary<string, object> superSymbolEvent)
        {
            RTR_SuperSymbolData info = new RTR_SuperSymbolData();

            var coordinates = superSymbolEvent["coordinates"] as List<object>;
            foreach (List<object> coord in coordinates)
            {
                // The incoming coordinates are 1-based, so a pair [3, 2] becomes Vector2Int (2,
                // 1).
                Vector2Int coordinate = new Vector2Int(int.Parse(coord[0].ToString()) - 1, int.Parse(coord[1].ToString()) - 1);
                info.coordsList.Add(coordinate);
            }

            // Lower-casing lets "P1" and "p1" both match. Codes p1 to p4 map to four gem types,
            // and any other code falls back to SUPERSYMBOL.
            string symbol = superSymbolEvent["symbol"].ToString().ToLower();

            if (symbol.Equals("p1"))
            {
                info.symbol = SymbolType.EMERALD;
            }
            else if (symbol.Equals("p2"))
            {
                info.symbol = SymbolType.CITRINE;
            }
            else if (symbol.Equals("p3"))
            {
                info.symbol = SymbolType.AMETHYST;
            }
            else if (symbol.Equals("p4"))
            {
                info.symbol = SymbolType.RUBY;
            }
            else
            {
                info.symbol = SymbolType.SUPERSYMBOL;
            }
            return info;
        } 
    }
}
