/*
 * One cell of a grid. It holds its GamePosition and the character currently standing on it, which
 * other code sets and clears. It also keeps the first SkinnedMeshRenderer beneath it, whose
 * material can be swapped.
 */
using Brisatix.BRAREVIO.Character;
using UnityEngine;

namespace Brisatix.BRAREVIO.Gameplay
{
    /// <summary>
    /// Represents an element in the game grid.
    /// </summary>
    public class GridElement : MonoBehaviour
    {
        /// <summary>
        /// Gets a value indicating Grid coordinates and owner type.
        /// </summary>
        public GamePosition GamePosition { get; private set; }

        /// <summary>
        /// Gets or sets the character associated with the current grid object.
        /// </summary>
        public GameCharacter Character { get; set; }

        /// <summary>
        /// The SkinnedMeshRenderer for the grid element.
        /// </summary>
        private SkinnedMeshRenderer _meshRenderer;

        private void Awake()
        {
            // The renderer is searched for once on Awake; a missing renderer only logs a warning.
            _meshRenderer = GetComponentInChildren<SkinnedMeshRenderer>();
            if (_meshRenderer == null)
            {
                Debug.LogWarning($"Could not find a SkinnedMeshRenderer in the hierarchy of {name}.");
            }
        }
        /// <summary>
        /// Sets the material for the mesh renderer of the grid element.
        /// </summary>
        /// <param name="material">The material to be set.</param>
        public void SetMaterial(Material material)
        {
            // Assigns the material to this cell's renderer only, leaving other cells built from
            // the same prefab unchanged.
            _meshRenderer.material = material;
        }

        /// <summary>
        /// Sets the grid coordinates and owner for the grid element.
        /// </summary>
        /// <param name="coordinates">The grid coordinates to set.</param>
        /// <param name="owner">The owner of the grid element.</param>
        public void SetGridCoordinatesAndOwner(Vector2Int coordinates, GridOwnerType owner)
        {
            // Replaces the whole struct, since a field of a struct returned by a property cannot
            // be assigned on its own.
            GamePosition = new GamePosition()
            {
                Coordinates = coordinates,
                GridOwner = owner
            };
        }

        public override string ToString()
        {
            return $"GridElement at {GamePosition} with character {Character}";
        }
    }
}
