/*
 * Each pattern asset holds the ordered enemy-grid coordinates that EnemyPatternDistributor fills
 * first, one list for the front row and one for the back row.
 */
using UnityEngine;

namespace Brisatix.BRAREVIO.Gameplay
{
    /// <summary>
    /// Represents an enemy pattern definition that specifies the priorities for front and back row of enemy characters on a grid.
    /// </summary>
    [CreateAssetMenu(fileName = "EnemyPattern", menuName = "BRAREVIO/EnemyPattern")]
    public class EnemyPatternDefinition : ScriptableObject
    {
        /// <summary>
        /// Earlier entries are filled before later ones.
        /// </summary>
        [field: SerializeField] public Vector2Int[] FrontRowPriorities { get; private set; }
        [field: SerializeField] public Vector2Int[] BackRowPriorities { get; private set; }
    }
}
