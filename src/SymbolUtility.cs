/*
 * Builds an array of SymbolType values for indexes 0 up to the enum's name count minus one,
 * leaving out any in the exclusion list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class SymbolUtility
{
	public static SymbolType[] GetSymbols(params SymbolType[] excludedSymbols)
	{
		var maxLength = Enum.GetNames(typeof(SymbolType)).Length;
		List<SymbolType> symbols = new List<SymbolType>();

		for (int i = 0; i < maxLength; i++)
		{
			// Each index is cast directly, so the result matches the enum only when its values run
			// contiguously from zero.
			SymbolType symbol = (SymbolType)i;
			if (!excludedSymbols.Contains(symbol))
			{
				symbols.Add(symbol);
			}
		}
		
		return symbols.ToArray();
	}
}
