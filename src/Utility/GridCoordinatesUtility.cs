/*
 * Defines the player-facing direction vectors on the grid and converts between row/column pairs
 * and flat row-major indices, including a bounds check.
 */
using UnityEngine;

namespace Brisatix.BRAREVIO.Utility
{
    /// <summary>
    /// Provides some conventions regarding grid coordinates.
    /// </summary>
    public static class GridCoordinatesUtility
    {
        /// <summary>
        /// The direction pointing to the right for the player.
        /// </summary>
        public static Vector2Int Front => Vector2Int.right;
        
        /// <summary>
        /// The direction pointing to the left for the player.
        /// </summary>
        public static Vector2Int Back => Vector2Int.left;
        
        /// <summary>
        /// The direction pointing to the bottom for the player.
        /// </summary>
        public static Vector2Int Right => Vector2Int.down;
        
        /// <summary>
        /// The direction pointing to the top for the player.
        /// </summary>
        public static Vector2Int Left => Vector2Int.up;

        /// <summary>
        /// Calculates the flat index for given grid coordinates.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <param name="totalColumns">The total number of columns.</param>
        /// <returns>The flat index.</returns>
        public static int GetFlatIndex(int row, int column, int totalColumns)
        {
            // Row-major layout: row 2, column 3 with 5 columns gives 2 * 5 + 3 = 13.
            return (row * totalColumns) + column;
        }

        /// <summary>
        /// Calculates the grid coordinatesfrom the flat index.
        /// </summary>
        /// <param name="flatIndex">The flat index.</param>
        /// <param name="totalColumns">The total number of columns.</param>
        /// <returns>The grid coordinates.</returns>
        public static Vector2Int GetGridCoordinates(int flatIndex, int totalColumns)
        {
            // This inverts GetFlatIndex, with x holding the row and y the column: 13 with 5
            // columns gives (2, 3).
            return new Vector2Int(flatIndex / totalColumns, flatIndex % totalColumns);
        }

        /// <summary>
        /// Checks whether given grid coordinates are within the range.
        /// </summary>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <param name="totalRows">The total number of rows.</param>
        /// <param name="totalColumns">The total numbe rof columns.</param>
        /// <returns>True, if within the grid. False, otherwise.</returns>
        public static bool InRange(int row, int column, int totalRows, int totalColumns)
        {
            // Both bounds are zero-based, with the upper limits excluded.
            return row >= 0 && row < totalRows && column >= 0 && column < totalColumns;
        }
    }
}
