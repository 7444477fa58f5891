/*
 * Maps grid coordinates to positions from a cell size, optionally centred on the origin, and
 * flattens 2D cell indices into row-major 1D indices.
 */
using System.Collections.Generic;
using UnityEngine;

public class Grid2DPlotter : MonoBehaviour
{
    public bool enabledInPlayMode;

    public Vector2Int gridSize;
    public Vector2 cellSize;
    public bool centralizeGrid = true;
    public Vector3 gridOffset = Vector3.zero;

    private List<Transform> children = new List<Transform>();

    void Update()
    {

    }

    public Vector3 GridToPosition(Vector2Int boardLenght, Vector2Int coordinate)
    {
        //NOTE: It uses the grid BOARD size to calculate the position rather than the actual size.
        Vector3 boardLengthCoordinate = new Vector3(boardLenght.x * cellSize.x, boardLenght.y * cellSize.y);

        Vector3 boardPosition = new Vector3(coordinate.x * cellSize.x, coordinate.y * cellSize.y);

        if (centralizeGrid)
        {
            // Centring shifts back by half the board and forward by half a cell, so cell centres
            // sit symmetrically: board (4,2), cell (1,1), coordinate (0,0) gives
            // (0,0)-(2,1)+(0.5,0.5) = (-1.5,-0.5).
            return boardPosition - new Vector3(boardLengthCoordinate.x / 2f, boardLengthCoordinate.y / 2f) + new Vector3(cellSize.x, cellSize.y) * 0.5f + gridOffset;
        }
        else
        {
            return boardPosition + gridOffset;
        }
    }

   public int BiToOneDimensionalIterator(int x, int y)
    {
        return BiToOneDimensionalIterator(new Vector2Int(x, y));
    }

    public int BiToOneDimensionalIterator(Vector2Int index)
    {
        // Row-major: with gridSize.x 5, (2,3) gives 3*5+2 = 17.
        return index.y * gridSize.x + index.x;
    }
}
