/*
 * Data asset describing one character type: display name, starting stats, per-level upgrade
 * increments, attack pattern, prefab, preview sprite, and attack and death audio. The upgrade
 * helpers scale the upgrade stats linearly by a number of levels.
 */
using UnityEngine;
using UnityEngine.Audio;

namespace Brisatix.BRAREVIO.Character
{
    /// <summary>
    /// Contains the definition of a character and its initial state.
    /// </summary>
    [CreateAssetMenu(fileName = "CharacterDefinition", menuName = "BRAREVIO/CharacterDefinition")]
    public class CharacterDefinition : ScriptableObject
    {
        [SerializeField] private string _characterName;
        
        [SerializeField] private CharacterStats _startingStats;
        [SerializeField] private CharacterStats _upgradeStats;

        [SerializeField] private AttackPatternType _attackPatternType;

        [SerializeField] private GameObject _characterPrefab;
        
        [SerializeField] private Sprite _characterPreviewSprite;
        
        [SerializeField] private AudioResource _attackAudios;
        [SerializeField] private AudioResource _deathAudios;
        
        public string CharacterName => _characterName;

        public CharacterStats StartingStats => _startingStats;
        public CharacterStats UpgradeStats => _upgradeStats;

        public AttackPatternType AttackPatternType => _attackPatternType;

        public GameObject CharacterPrefab => _characterPrefab;
        
        public Sprite CharacterPreviewSprite => _characterPreviewSprite;
        
        public AudioResource AttackAudios => _attackAudios;
        public AudioResource DeathAudios => _deathAudios;
        
        /// <summary>
        /// Scales the per-level increment linearly; for example, an upgrade Health of 5 over 3
        /// levels adds 15. Zero levels gives 0, and there is no check for overflow or negative
        /// levels.
        /// </summary>
        public int HealthUpgradeForLevels(int levels) => _upgradeStats.Health * levels;
        public int AttackUpgradeForLevels(int levels) => _upgradeStats.Attack * levels;
        public int TurnDelayUpgradeForLevels(int levels) => _upgradeStats.TurnDelay * levels;
    }
}
