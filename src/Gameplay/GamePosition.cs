/*
 * Identifies one grid cell by the grid it belongs to and its coordinates within it, x being the
 * row and y the column as GridGenerator assigns them.
 */
using UnityEngine;

namespace Brisatix.BRAREVIO.Gameplay
{
    /// <summary>
    /// Describes a position on the game grid by its owner and its grid coordinates.
    /// </summary>
    public struct GamePosition
    {
        public GridOwnerType GridOwner;
        public Vector2Int Coordinates;

        public override string ToString()
        {
            return $"GamePosition: Owner={GridOwner}, Coordinates={Coordinates}";
        }
    }
}
