/*
 * Static helpers that treat grid.Slots as one flat row-major list, where index = row * Bounds.x +
 * column for a grid of Bounds.x columns and Bounds.y rows. Most methods convert between (column,
 * row) and that index, then fetch, filter or loop over slots. A parallel _XRowYColumn_ByRow family
 * uses column-major order instead (index = column * Bounds.y + row). The animation helpers change
 * symbol types at once and then move the visual symbol objects with MoveTo. GetWinlines checks a
 * flat symbol array, where wild matches anything.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class GridExtensions
{
    /// <summary>
    /// Shifts every symbol in the column one slot along: slot 0 takes newSymbol, slot i takes the
    /// old type of slot i - 1, and the old type of the last slot drops out. Each symbol object is
    /// then moved one spacing up and animated with MoveTo.
    /// </summary>
    public static void InsertSymbolAbove (this AbstractGrid grid,
        int column, SymbolType newSymbol,
        float slotDelayTime = 0.1f, float animationDuration = 0.5f, bool fromTopToBottom = false, float spacingYOffset = 0f, bool useAuxSymbol = true,
        Interpolator interpolator = null)
    {
        List<GridSlot> columnSlots = grid.GetColumnSlots<GridSlot>(column);
        int slotsInColumn = columnSlots.Count;

        // The types are copied first because the next loop overwrites slots in ascending order.
        // Reading slot i - 1 live would give its new type, and newSymbol would spread down the
        // whole column.
        List<SymbolType> currentSymbolTypes = new List<SymbolType>();
        for (int i = 0; i < slotsInColumn; i++)
            currentSymbolTypes.Add(columnSlots[i].Symbol);

        // Assign new Symbol Type to Column First Slot, and passing the collumn symbols one way.
        // Until we have a new symbol for every collumn slot
        // Also, assign the slot symbols gameobject to a auxsymbol gameobject, so they come out of the grid graphically
        for (int i = 0; i < slotsInColumn; i++)
        {
            GridSlotSymbol slotSymbol = columnSlots[i].SlotSymbol;
            // The sprite is copied into the aux symbol before SetSymbol replaces it, so the aux
            // keeps the outgoing image. Only the last slot's aux is shown later.
            slotSymbol.auxSymbols[0].SetSprite(slotSymbol);
            if (i == 0) slotSymbol.SetSymbol(newSymbol);
            else slotSymbol.SetSymbol(currentSymbolTypes[i - 1]);
        }

        // The delay uses the loop counter i, not index, so fromTopToBottom decides which slot
        // starts first. With 3 slots, fromTopToBottom false and a 0.1 delay, the last slot starts
        // at 0, the middle one at 0.1 and slot 0 at 0.2.
        int index = 0;
        for (int i = 0; i < slotsInColumn; i++)
        {
            if (fromTopToBottom) index = i;
            else index = slotsInColumn - 1 - i;

            GridSlotSymbol slotSymbol = columnSlots[index].SlotSymbol;
            var newPosition = slotSymbol.position + new Vector3(0f, grid.Spacing.y);
            // Only slot 0, the one that receives newSymbol, gets the extra spacingYOffset.
            if (index == 0) newPosition += new Vector3(0f, spacingYOffset, 0f);

            // The last slot's aux starts at its local origin, fully opaque, and moves down by
            // Spacing.y + spacingYOffset from the slot's current position. Its alpha is set to 0
            // when the move completes, so the dropped symbol slides out and then disappears.
            if (index == slotsInColumn - 1 && useAuxSymbol)
            {
                slotSymbol.auxSymbols[0].localPosition = Vector3.zero;
                slotSymbol.auxSymbols[0].alpha = 1f;
                var auxSymbolNextPosition = slotSymbol.position - new Vector3(0, grid.Spacing.y + spacingYOffset);
                slotSymbol.auxSymbols[0].MoveTo(animationDuration, slotDelayTime * i, auxSymbolNextPosition, false, interpolator, null, () => slotSymbol.auxSymbols[0].alpha = 0f);
            }

            slotSymbol.position = newPosition;
            slotSymbol.MoveTo(animationDuration, slotDelayTime * i, default, true, interpolator, null, null);
        }
    }

    /// <summary>
    /// Swaps the symbol types of the two slots right away. Each symbol object is then placed at the
    /// other's old world position and animated with MoveTo. Sorting orders are raised during the
    /// move and put back in each completion callback.
    /// </summary>
    public static void SwapSymbols (this AbstractGrid grid, AbstractGridSlot gridSlotA, AbstractGridSlot gridSlotB, float duration = 0.5f, Interpolator interpolator = null)
    {
        SlotSymbolBase slotA = gridSlotA.SlotSymbol;
        SlotSymbolBase slotB = gridSlotB.SlotSymbol;

        SymbolType slotAType = gridSlotA.Symbol;
        SymbolType slotBType = gridSlotB.Symbol;

        // The original orders are captured before anything changes, so the completion lambdas can
        // restore them exactly.
        int slotASortingOrder = gridSlotA.SlotSymbol.render.sortingOrder;
        int slotBSortingOrder = gridSlotB.SlotSymbol.render.sortingOrder;

        gridSlotA.SetSymbol(slotBType);
        gridSlotB.SetSymbol(slotAType);

        Vector3 slotAPosition = slotA.position;
        Vector3 slotBPosition = slotB.position;

        slotA.position = slotBPosition;
        slotB.position = slotAPosition;
        
        // A gets +2 and B +1, so when both start at the same order, A draws above B while they
        // cross.
        gridSlotA.SlotSymbol.render.sortingOrder = slotASortingOrder + 2;
        gridSlotB.SlotSymbol.render.sortingOrder = slotBSortingOrder + 1;

        gridSlotA.SlotSymbol.MoveTo(duration, 0, default, true, interpolator, null, () => gridSlotA.SlotSymbol.render.sortingOrder = slotASortingOrder);
        gridSlotB.SlotSymbol.MoveTo(duration, 0, default, true, interpolator, null, () => gridSlotB.SlotSymbol.render.sortingOrder = slotBSortingOrder);
    }

    /// <summary>
    /// Starts a swap but leaves the animation to the caller. It raises the sorting orders (+3 and
    /// +2) and returns both symbol objects cast with "as", so either is null if it is not a
    /// GRIDSLOTSYMBOL. It also returns each symbol's target position and a finish Action. The
    /// caller must invoke that Action after its animation: it restores the orders, swaps the types,
    /// and resets both symbols' local position and rotation.
    /// </summary>
    public static (GRIDSLOTSYMBOL, GRIDSLOTSYMBOL, Vector3, Vector3, Action) SwapSymbols<GRIDSLOTSYMBOL>(this AbstractGrid grid, AbstractGridSlot gridSlotA, AbstractGridSlot gridSlotB) where GRIDSLOTSYMBOL : SlotSymbolBase
    {
        int slotASortingOrder = gridSlotA.SlotSymbol.render.sortingOrder;
        int slotBSortingOrder = gridSlotB.SlotSymbol.render.sortingOrder;

        // The targets are the slot transforms' positions, not the symbol objects' positions. The
        // first returned Vector3, slotBPosition, is the target for A's symbol.
        Vector3 slotAPosition = gridSlotA.transform.position;
        Vector3 slotBPosition = gridSlotB.transform.position;

        gridSlotA.SlotSymbol.SetSortingOrder(slotASortingOrder + 3);
        gridSlotB.SlotSymbol.SetSortingOrder(slotBSortingOrder + 2);


        SymbolType slotASymbolType = gridSlotA.Symbol;
        SymbolType slotBSymbolType = gridSlotB.Symbol;

        return (gridSlotA.SlotSymbol as GRIDSLOTSYMBOL, gridSlotB.SlotSymbol as GRIDSLOTSYMBOL, slotBPosition, slotAPosition, ()=> 
        {
            gridSlotA.SlotSymbol.SetSortingOrder(slotASortingOrder);
            gridSlotB.SlotSymbol.SetSortingOrder(slotBSortingOrder);

            gridSlotA.SetSymbol(slotBSymbolType);
            gridSlotB.SetSymbol(slotASymbolType);

            gridSlotA.SlotSymbol.localPosition = Vector3.zero;
            gridSlotA.SlotSymbol.transform.localRotation = Quaternion.identity;

            gridSlotB.SlotSymbol.localPosition = Vector3.zero;
            gridSlotB.SlotSymbol.transform.localRotation = Quaternion.identity;
        });
    }

    /// <summary>
    /// Row-major indexes of one column, from row 0 down. With Bounds (5, 3) and column 2, the
    /// result is 2, 7, 12.
    /// </summary>
    public static List<int> GetIndexsByColumn(this BaseGrid grid, int column)
    {
        List<int> indexList = new List<int>();
        var bounds = grid.Bounds;
        for (int row = 0; row < bounds.y; row++)
        {
            indexList.Add(column + row * bounds.x);
        }

        return indexList;
    }

    /// <summary>
    /// symbols is a row-major array covering the whole grid. Each row, then each column, then two
    /// diagonals is copied into the shared lineSymbols buffer. The line is kept if it passes
    /// IsValidWinline. ToArray snapshots the buffer, so clearing it for the next line leaves
    /// earlier results intact. Only symbol types and an orientation are returned, not slot indexes.
    /// </summary>
    public static List<(SymbolType[] winlines, WinlineOrientation orientation)> GetWinlines (this BaseGrid grid, SymbolType[] symbols)
    {
        var bounds = grid.Bounds;
        List<SymbolType> lineSymbols = new List<SymbolType>();

        List<(SymbolType[] winlines, WinlineOrientation orientation)> winlinesResult = new List<(SymbolType[] winlines, WinlineOrientation orientation)>();

        // Rows
        for (int r = 0; r < bounds.y; r++)
        {
            lineSymbols.Clear();
            for (int c = 0; c < bounds.x; c++)
            {
                lineSymbols.Add(symbols[grid.BiToOneDimensionalIterator(c, r)]);
            }
            if (IsValidWinline())
                winlinesResult.Add((lineSymbols.ToArray(), WinlineOrientation.Horizontal));
        }

        // Colummns
        for (int c = 0; c < bounds.x; c++)
        {
            lineSymbols.Clear();
            for (int r = 0; r < bounds.y; r++)
            {
                lineSymbols.Add(symbols[grid.BiToOneDimensionalIterator(c, r)]);
            }
            if (IsValidWinline())
                winlinesResult.Add((lineSymbols.ToArray(), WinlineOrientation.Vertical));
        }

        // Diagonals
        lineSymbols.Clear();
        // Both diagonals have Bounds.x cells and use row i up to Bounds.x - 1, so they need at
        // least as many rows as columns.
        for (int i = 0; i < bounds.x; i++)
        {
            lineSymbols.Add(symbols[grid.BiToOneDimensionalIterator(i, i)]);
        }
        if (IsValidWinline())
            winlinesResult.Add((lineSymbols.ToArray(), WinlineOrientation.Diagonal));

        // The second diagonal runs from (column 0, row Bounds.x - 1) to (column Bounds.x - 1, row
        // 0).
        lineSymbols.Clear();
        for (int i = 0; i < bounds.x; i++)
        {
            lineSymbols.Add(symbols[grid.BiToOneDimensionalIterator(i, bounds.x - 1 - i)]);
        }
        if (IsValidWinline())
            winlinesResult.Add((lineSymbols.ToArray(), WinlineOrientation.Diagonal));

        return winlinesResult;

        // LOCAL FUNCTIONS
        //-------------------------
        bool IsValidWinline()
        {
            // A line is valid when all of its non-wild symbols are the same type. [wild, p3, p3]
            // passes, [p3, wild, p2] fails, and an all-wild line passes. The starting p1 value is
            // never compared, because validIsInitialized guards its first use.
            SymbolType validType = SymbolType.p1;
            bool validIsInitialized = false;
            for (int i = 0; i < lineSymbols.Count; i++)
            {
                if (lineSymbols[i] != SymbolType.wild)
                {
                    if (!validIsInitialized)
                    {
                        validIsInitialized = true;
                        validType = lineSymbols[i];
                    }
                    else if (validType != lineSymbols[i])
                        return false;
                }
            }
            return true;
        }
    }

    /// <summary>
    /// For a non-negative index, Mathf.Repeat gives the same result as index % Bounds.x. With
    /// Bounds.x = 5, index 7 gives (column 2, row 1).
    /// </summary>
    public static (int column, int row) GetSlotColumnRow (this AbstractGrid grid, int slotIndex)
    {
        var column = (int)Mathf.Repeat(slotIndex, grid.Bounds.x);
        var row = slotIndex / grid.Bounds.x;

        return (column, row);
    }

    /// <summary>
    /// Every overload comes down to the two bounds-based formulas below. Note that the
    /// _XRowYColumn_ByRow variants take row before column.
    /// </summary>
    public static int BiToOneDimensionalIterator(this AbstractGrid grid, int column, int row) => BiToOneDimensionalIterator(grid.Bounds, column, row);
    public static int BiToOneDimensionalIterator_XRowYColumn_ByRow(this AbstractGrid grid, int row, int column) => BiToOneDimensionalIterator_XRowYColumn_ByRow(grid.Bounds, row, column);
    public static int BiToOneDimensionalIterator(this AbstractGrid grid, Vector2Int coords) => BiToOneDimensionalIterator(grid.Bounds, coords.x, coords.y);
    public static int BiToOneDimensionalIterator(this AbstractGrid grid, (int column, int row) coords) => BiToOneDimensionalIterator(grid.Bounds, coords.column, coords.row);
    public static int BiToOneDimensionalIterator(Vector2Int bounds, int column, int row) => row * bounds.x + column;
    /// <summary>
    /// Column-major order. With Bounds (5, 3), (column 1, row 2) is 1 * 3 + 2 = 5, while the
    /// row-major formula above gives 2 * 5 + 1 = 11.
    /// </summary>
    public static int BiToOneDimensionalIterator_XRowYColumn_ByRow(Vector2Int bounds, int row, int column) => column * bounds.y + row;

    /// <summary>
    /// Inverse of row-major indexing, with x = column and y = row. With Bounds (5, 3), index 11
    /// gives (1, 2).
    /// </summary>
    public static Vector2Int OneToBiDimensionalIterator (this Vector2Int bounds, int index)
    {
        int x = index % bounds.x;
        int y = (index - x) / bounds.x;
        return new Vector2Int (x, y);
    }

    /// <summary>
    /// Inverse of column-major indexing, still returned as (column, row). With Bounds (5, 3), index
    /// 5 gives row 2 and column 1, so (1, 2).
    /// </summary>
    public static Vector2Int OneToBiDimensionalIteratorByRow(Vector2Int bounds, int index)
    {
        int row = index % bounds.y;
        int column = (index - row) / bounds.y;
        return new Vector2Int(column, row);
    }

    /// <summary>
    /// Same decoding as OneToBiDimensionalIteratorByRow, but it returns (row, column). Index 5
    /// gives (2, 1), the form GetGridSlot_XRowYColumn_ByRow reads back, with x as the row.
    /// </summary>
    public static Vector2Int OneToBiDimensionalIterator_XRowYColumn_ByRow(Vector2Int bounds, int index)
    {
        int row = index % bounds.y;
        int column = (index - row) / bounds.y;
        return new Vector2Int(row, column);
    }

    public static Vector2Int GetCoords_XRowYColumn_ByRow(this AbstractGrid grid, int index) => OneToBiDimensionalIterator_XRowYColumn_ByRow(grid.Bounds, index);
    public static Vector2Int GetCoords(this AbstractGrid grid, int index) => OneToBiDimensionalIterator(grid.Bounds, index);
    public static Vector2Int GetCoordsByRow (this AbstractGrid grid, int index) => OneToBiDimensionalIteratorByRow(grid.Bounds, index);
    /// <summary>
    /// Same row-major formula as BiToOneDimensionalIterator.
    /// </summary>
    public static int GetIndex (this AbstractGrid grid, Vector2Int coords) => coords.x + coords.y * grid.Bounds.x;
    /// <summary>
    /// The grid overloads cast with "as", so a slot of another type comes back as null rather than
    /// throwing.
    /// </summary>
    public static GRIDSLOT GetGridSlot<GRIDSLOT>(this AbstractGrid grid, int index) where GRIDSLOT : AbstractGridSlot => grid.Slots[index] as GRIDSLOT;
    public static GRIDSLOT GetGridSlot<GRIDSLOT>(this AbstractGrid grid, int column, int row) where GRIDSLOT : AbstractGridSlot => grid.Slots[grid.BiToOneDimensionalIterator(column, row)] as GRIDSLOT;
    public static GRIDSLOT GetGridSlot_XRowYColumn_ByRow<GRIDSLOT>(this AbstractGrid grid, Vector2Int coords) where GRIDSLOT : AbstractGridSlot => grid.Slots[grid.BiToOneDimensionalIterator_XRowYColumn_ByRow(coords.x, coords.y)] as GRIDSLOT;
    /// <summary>
    /// These list overloads skip the grid, so bounds must describe the list's own layout.
    /// </summary>
    public static GRIDSLOT GetGridSlot<GRIDSLOT>(List<GRIDSLOT> list, Vector2Int bounds, int column, int row) where GRIDSLOT : AbstractGridSlot => list[BiToOneDimensionalIterator(bounds, column, row)];
    public static GRIDSLOT GetGridSlot<GRIDSLOT>(this AbstractGrid grid, Vector2Int coord) where GRIDSLOT : AbstractGridSlot => grid.Slots[grid.BiToOneDimensionalIterator(coord.x, coord.y)] as GRIDSLOT;
    public static GRIDSLOT GetGridSlot<GRIDSLOT>(List<GRIDSLOT> list, Vector2Int bounds, Vector2Int coord) where GRIDSLOT : AbstractGridSlot => list[BiToOneDimensionalIterator(bounds, coord.x, coord.y)];
    /// <summary>
    /// An out-of-range index is logged and leaves null at that position, so the result always has
    /// one entry per requested index.
    /// </summary>
    public static GRIDSLOT[] GetGridSlots<GRIDSLOT>(this AbstractGrid grid, int[] indexes) where GRIDSLOT : AbstractGridSlot
    {
        GRIDSLOT[] returnArray = new GRIDSLOT[indexes.Length];
        for (int i = 0; i < indexes.Length; i++)
            if (indexes[i] < 0 || indexes[i] >= grid.Slots.Count)
                Debug.LogError ($"Index {indexes[i]} is out of bounds");
            else
                returnArray[i] = grid.Slots[indexes[i]] as GRIDSLOT;

        return returnArray;
    }

    public static GRIDSLOT[] GetGridSlots<GRIDSLOT>(this AbstractGrid grid, List<int> indexes) where GRIDSLOT : AbstractGridSlot
    {
        GRIDSLOT[] returnArray = new GRIDSLOT[indexes.Count];
        for (int i = 0; i < indexes.Count; i++)
            if (indexes[i] < 0 || indexes[i] >= grid.Slots.Count)
                Debug.LogError($"Index {indexes[i]} is out of bounds");
            else
                returnArray[i] = grid.Slots[indexes[i]] as GRIDSLOT;

        return returnArray;
    }

    /// <summary>
    /// Scans every slot; the matches are cast with "as", like the other grid lookups.
    /// </summary>
    public static List<GRIDSLOT> GetSlotsWithSymbol<GRIDSLOT>(this AbstractGrid grid, SymbolType type) where GRIDSLOT : AbstractGridSlot
    {
        List<GRIDSLOT> slotsWithSymbol = new List<GRIDSLOT>();
        for (int i = 0; i < grid.Slots.Count; i++)
        {
            if (grid.Slots[i].Symbol == type)
                slotsWithSymbol.Add(grid.Slots[i] as GRIDSLOT);
        }
        return slotsWithSymbol;
    }

    /// <summary>
    /// Slots come back in row order, so element 0 is row 0; InsertSymbolAbove depends on this.
    /// </summary>
    public static List<T> GetColumnSlots<T>(this AbstractGrid grid, int column) where T : AbstractGridSlot
    {
        List<T> columnList = new List<T>();
        var bounds = grid.Bounds;
        for (int row = 0; row < bounds.y; row++)
        {
            columnList.Add(grid.Slots[column + row * bounds.x] as T);
        }
        return columnList;
    }

    public static List<GRIDSLOT> GetColumnSlots<GRIDSLOT>(List<GRIDSLOT> slots, Vector2Int bounds, int column) where GRIDSLOT : AbstractGridSlot
    {
        List<GRIDSLOT> columnList = new List<GRIDSLOT>();
        for (int row = 0; row < bounds.y; row++)
        {
            columnList.Add(slots[column + row * bounds.x]);
        }
        return columnList;
    }

    public static List<GRIDSLOT> GetRowSlots<GRIDSLOT>(this AbstractGrid grid, int row) where GRIDSLOT : AbstractGridSlot
    {
        List<GRIDSLOT> rowList = new List<GRIDSLOT>();
        for (int column = 0; column < grid.Bounds.x; column++)
        {
            rowList.Add(grid.Slots[column + row * grid.Bounds.x] as GRIDSLOT);
        }
        return rowList;
    }

    /// <summary>
    /// The callback gets the column number alongside the slot; ForEachColumnSlot passes the row
    /// number instead.
    /// </summary>
    public static void ForEachRowSlot<GRIDSLOT>(this AbstractGrid grid, int row, Action<int, GRIDSLOT> onIterate) where GRIDSLOT : AbstractGridSlot
    {
        for (int column = 0; column < grid.Bounds.x; column++)
            onIterate(column, grid.Slots[grid.BiToOneDimensionalIterator(column, row)] as GRIDSLOT);
    }

    public static void ForEachColumnSlot<GRIDSLOT>(this AbstractGrid grid, int column, Action<int, GRIDSLOT> onIterate) where GRIDSLOT : AbstractGridSlot
    {
        for (int row = 0; row < grid.Bounds.y; row++)
            onIterate(row, grid.Slots[grid.BiToOneDimensionalIterator(column, row)] as GRIDSLOT);
    }

    public static List<GRIDSLOT> GetRowSlots<GRIDSLOT>(List<GRIDSLOT> slots, Vector2Int bounds, int row) where GRIDSLOT : AbstractGridSlot
    {
        List<GRIDSLOT> rowList = new List<GRIDSLOT>();
        for (int column = 0; column < bounds.x; column++)
        {
            rowList.Add(slots[column + row * bounds.x]);
        }
        return rowList;
    }

    /// <summary>
    /// Unlike the "as" lookups, Cast throws InvalidCastException if any slot is not a GRIDSLOT.
    /// </summary>
    public static List<GRIDSLOT> GetSlots<GRIDSLOT>(this AbstractGrid grid) where GRIDSLOT : AbstractGridSlot => grid.Slots.Cast<GRIDSLOT>().ToList();
    public static GRIDDATA GetCurrentData<GRIDDATA>(this AbstractGrid grid) where GRIDDATA : AbstractGridData => grid.currentData as GRIDDATA;

    /// <summary>
    /// Returns 0 to Bounds.x * Bounds.y - 1 in order; it does not read Slots.
    /// </summary>
    public static int[] GetSlotIndexes(this AbstractGrid grid)
    {
        int[] slotIndexes = new int[grid.Bounds.x * grid.Bounds.y];
        for (int i = 0; i < slotIndexes.Length; i++)
            slotIndexes[i] = i;

        return slotIndexes;
    }

    /// <summary>
    /// An empty list divides zero by zero, giving NaN components.
    /// </summary>
    public static Vector3 AverageSlotsPosition<GRIDSLOT>(this List<GRIDSLOT> slots) where GRIDSLOT : AbstractGridSlot
    {
        Vector3 averagePosition = new Vector3();
        for (int i = 0; i < slots.Count; i++)
            averagePosition += slots[i].transform.position;

        averagePosition /= slots.Count;

        return averagePosition;
    }

    public static void SetSymbolsVisible(this AbstractGrid grid, bool value, bool useTransition = true)
    {
        for (int i = 0; i < grid.Slots.Count; i++)
            grid.Slots[i].SetVisible(value, useTransition);
    }

    public static void SetSymbolsAlpha(this AbstractGrid grid, float value)
    {
        for (int i = 0; i < grid.Slots.Count; i++)
            grid.Slots[i].SetAlpha(value, true);
    }

    public static void SetSymbolsSortingOrder(this AbstractGrid grid, int sortingOrder)
    {
        for (int i = 0; i < grid.Slots.Count; i++)
            grid.Slots[i].SetSortingOrder(sortingOrder);
    }

    public static void SetSymbolsFocused(this AbstractGrid grid, bool value, bool useTransition = true)
    {
        for (int i = 0; i < grid.Slots.Count; i++)
            grid.Slots[i].SetFocused(value, useTransition);
    }

    /// <summary>
    /// Each slot is focused exactly when its index appears in slotIndexes, and every other slot is
    /// unfocused.
    /// </summary>
    public static void SetSymbolsFocused(this AbstractGrid grid, int[] slotIndexes, bool useTransition = true)
    {
        for (int i = 0; i < grid.Slots.Count; i++)
            grid.Slots[i].SetFocused(slotIndexes.Contains (i), useTransition);
    }

    /// <summary>
    /// When called with a single bool, C# prefers this overload over the (value, useTransition)
    /// one, so the bool is passed on as the focus value, with transition on.
    /// </summary>
    public static void SetSymbolsFocused(this AbstractGrid grid, bool useTransition = true) => grid.SetSymbolsFocused (useTransition, true);

    public static void SortWinlineDataSlotIndexes (this AbstractGrid grid, ref WinlineData[] winlinesData)
    {
        SortWinlineDataSlotIndexes(grid.Bounds, ref winlinesData);
    }

    /// <summary>
    /// Each winline's indexes are reordered by their column, decoded row-major. OrderBy is stable,
    /// so indexes that share a column keep their relative order.
    /// </summary>
    public static void SortWinlineDataSlotIndexes (Vector2Int gridBounds, ref WinlineData[] winlinesData)
    {
        for (int i = 0; i < winlinesData.Length; i++)
            winlinesData[i].slotIndexes = winlinesData[i].slotIndexes.OrderBy(index => OneToBiDimensionalIterator(gridBounds, index).x).ToList();
    }

    /// <summary>
    /// Returns up to eight neighbours in row-major order: the row above left to right, then left
    /// and right, then the row below. With Bounds (5, 3) and slot 5 (column 0, row 1), the result
    /// is 0, 1, 6, 10, 11.
    /// </summary>
    public static List<int> GetNeighborSlotsIndexes(this AbstractGrid grid, int slotIndex)
    {
        //returnList index is the top-down, left-to-right index of the neighboring slot
        List<int> returnList = new List<int>();
        
        //top part
        if (slotIndex - grid.Bounds.x >= 0)
        {
            if (IsColumnBeforeSlot(slotIndex)) 
                returnList.Add(slotIndex - grid.Bounds.x - 1);
            
            returnList.Add(slotIndex - grid.Bounds.x);
            
            if (IsColumnAfterSlot(slotIndex))
                returnList.Add(slotIndex - grid.Bounds.x + 1);
        }

        //middle part
        if (IsColumnBeforeSlot(slotIndex)) 
            returnList.Add(slotIndex - 1);
        
        if (IsColumnAfterSlot(slotIndex)) 
            returnList.Add(slotIndex + 1);
        
        //bottom part
        if (slotIndex + grid.Bounds.x < grid.Slots.Count)
        {
            if (IsColumnBeforeSlot(slotIndex)) 
                returnList.Add(slotIndex + grid.Bounds.x - 1);
            
            returnList.Add(slotIndex + grid.Bounds.x);
            
            if (IsColumnAfterSlot(slotIndex))
                returnList.Add(slotIndex + grid.Bounds.x + 1);
        }

        return returnList;
        
        // The modulo checks stop a neighbour from wrapping onto the previous or next row at the
        // left and right edges.
        bool IsColumnBeforeSlot(int index) => index % grid.Bounds.x > 0;
        
        bool IsColumnAfterSlot(int index) => index % grid.Bounds.x < grid.Bounds.x - 1;
    }
}
