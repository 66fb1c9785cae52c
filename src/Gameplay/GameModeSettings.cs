/*
 * Holds the tuning values of one game mode as an asset that GameStateController reads. These cover
 * starting health on both sides, how surviving units turn into damage, and link effect points for
 * new player characters. They also cover initial unit counts, per-round rewards, the tables that
 * decide upgrades, and the enemy patterns to choose from.
 */
using UnityEngine;

namespace Brisatix.BRAREVIO.Gameplay {
    [CreateAssetMenu(fileName = nameof(GameModeSettings), menuName = "BRAREVIO/GameModeSettings")]
    public class GameModeSettings : ScriptableObject
    {
        [Header("Health and Damage")]
        [field: SerializeField] public int PlayerHealth { get; private set; }
        [field: SerializeField] public int EnemyHealth { get; private set; }
        /// <summary>
        /// Each factor multiplies its own side's surviving unit count after a battle; the result,
        /// rounded up, is taken from the other side's health.
        /// </summary>
        [field: SerializeField] public float PlayerDamageFactor { get; private set; }
        [field: SerializeField] public float EnemyDamageFactor { get; private set; }

        [Header("Link Effects")]
        [field: SerializeField] public int PositiveLinkEffectPoints { get; private set; }
        [field: SerializeField] public int NegativeLinkEffectPoints { get; private set; }

        [Header("Game Start")]
        [field: SerializeField] public int InitialPlayerUnits { get; private set; }
        [field: SerializeField] public int InitialEnemyUnits { get; private set; }

        [Header("Battle Rewards")]
        [field: SerializeField] public int RewardsPerRound { get; private set; }
        /// <summary>
        /// Enemy rewards per round are RewardsPerRound times this factor, rounded down.
        /// </summary>
        [field: SerializeField] public float EnemyRewardFactor { get; private set; }
        [field: SerializeField] public int WinRewardBonus { get; private set; }
        [field: SerializeField, Tooltip("Save probabilities in ascending order as x=CharacterLimit, y=ProbabilityForUpgrade01")] 
                public Vector2[]  UpgradeProbabilities { get; private set; }
        [field: SerializeField, Tooltip("Save probabilities to upgrade idx+1 levels in full percent")] 
                public int[] PlayerUpgradeLevelsDistribution { get; private set; }
        [field: SerializeField, Tooltip("Save probabilities to upgrade idx+1 levels in full percent")] 
                public int[] EnemyUpgradeLevelsDistribution { get; private set; }

        [Header("Enemy Pattern")]
        [field: SerializeField] public EnemyPatternDefinition[] EnemyPatterns { get; private set; }
    }
}
