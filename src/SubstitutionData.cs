/*
 * Groups the data for one bonus's substitution: its prize symbols, the symbols they are replaced
 * by, and the (window, row) cells involved, optionally with values for both symbol arrays. The
 * shorter constructor leaves both value arrays null, so readers must check them before indexing.
 * Arrays and the list are stored by reference.
 */
using System.Collections.Generic;

[System.Serializable]
public class SubstitutionData 
{
    public readonly string bonusName;
    public readonly SymbolType[] prizeSymbols;
    public readonly SymbolType[] substitutionSymbols;
    public readonly List<(int window, int row)> substitutionCoord;
    public readonly int[] prizeSymbolValues;
    public readonly int[] substitutionSymbolValues;

    public SubstitutionData(string name, SymbolType[] symbols, SymbolType[] subSymbols, List<(int window, int row)> subCoord)
    {
        bonusName = name;
        prizeSymbols = symbols;
        substitutionSymbols = subSymbols;
        substitutionCoord = subCoord;
    }
    public SubstitutionData(string name, SymbolType[] symbols, SymbolType[] subSymbols, List<(int window, int row)> subCoord, int[] symbolValues, int[] subSymbolValues)
    {
        bonusName = name;
        prizeSymbols = symbols;
        substitutionSymbols = subSymbols;
        substitutionCoord = subCoord;
        prizeSymbolValues = symbolValues;
        substitutionSymbolValues = subSymbolValues;
    }
}
