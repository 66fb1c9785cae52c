/*
 * Drives a match from start to game over. StartGame sets health from the settings, picks a random
 * enemy pattern, spawns and arranges the initial enemies, and opens the shop for a number of
 * purchases. Each shop click uses up one purchase and reopens the shop while purchases remain.
 * When a battle ends, surviving units on each side damage the other. If neither side is out, both
 * get rewards: the player as shop purchases that may include upgrade offers, and the enemy as
 * upgrades or new units followed by rearrangement by the current pattern.
 */
using Brisatix.BRAREVIO.Audio;
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Brisatix.BRAREVIO.Gameplay
{
    /// <summary>
    /// This class controls the main game flow.
    /// </summary>
    public class GameStateController : MonoBehaviour
    {
        /// <summary>
        /// Raised once a side's health runs out, with true when the player won.
        /// </summary>
        public static event System.Action<bool/* playerWon */> OnGameOver;

        private static GameStateController _instance;
        /// <summary>
        /// Resolved the same way as CharacterSpawner.Instance: a scene lookup on the first read,
        /// and the first Awake keeps its instance.
        /// </summary>
        public static GameStateController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindAnyObjectByType<GameStateController>();
                }
                return _instance;
            }
            private set => _instance = value;
        }

        /// <summary>
        /// Both health values can drop below zero; they are only compared with zero after a battle.
        /// </summary>
        public int PlayerHealth { get; private set; }
        public int EnemyHealth { get; private set; }

        /// <summary>
        /// Gets or sets the settings for the game mode.
        /// </summary>
        /// <value>
        /// The settings for the game mode, including the enemy pattern to be used and properties for the level of difficulty.
        /// </value>
        [SerializeField] private GameModeSettings _gameModeSettings;

        /// <summary>
        /// Gets or sets the delay between a round and the respawn of the shop.
        /// </summary>
        /// <value>
        /// The delay in seconds, before the shop respawns after a round.
        /// </value>
        [SerializeField] private float _shopDelayAfterRound = 3f;

        /// <summary>
        /// The number of times the player is able to independently shop new characters.
        /// </summary>
        private int _playerShopsLeft;
        /// <summary>
        /// Set to true if the initial distribution of the player and enemy units is active.
        /// </summary>
        private bool _initialUnits;
        /// <summary>
        /// The current pattern for the distribution of new characters.
        /// </summary>
        private EnemyPatternDefinition _currentEnemyPattern;
        /// <summary>
        /// Characters bought by the player, which can be placed.
        /// </summary>
        private List<CharacterUpgradeContainer> possibleUpgrades = new List<CharacterUpgradeContainer>();

        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }

        private void OnEnable()
        {
            // This subscribes to the same shop click event as CharacterSpawner; the handlers must
            // work in either order, which is why reopening the shop is deferred.
            ShopMenuController.Instance.OnShopButtonClicked += ShopMenu_OnShopButtonClicked;
            BattleController.Instance.OnBattleCompleted += BattleController_OnBattleCompleted;
        }

        private void OnDisable()
        {
            if (ShopMenuController.Instance != null)
            {
                ShopMenuController.Instance.OnShopButtonClicked -= ShopMenu_OnShopButtonClicked;
            }

            if (BattleController.Instance != null)
            {
                BattleController.Instance.OnBattleCompleted -= BattleController_OnBattleCompleted;
            }
        }
        /// <summary>
        /// Starts the game with the specified game mode settings.
        /// </summary>
        /// <param name="gameModeSettings">The game mode settings to use. If null, the current game mode settings will be used.</param>
        public void StartGame(GameModeSettings gameModeSettings = null)
        {
            // A null argument keeps the serialized settings, which then must already be assigned.
            if(gameModeSettings != null)
            {
                _gameModeSettings = gameModeSettings;
            }

            MusicAudioController.Instance.TransitionToPreparation();

            PlayerHealth = _gameModeSettings.PlayerHealth;
            EnemyHealth = _gameModeSettings.EnemyHealth;

            GameHUDController.Instance.UpdateHealthValues(PlayerHealth, EnemyHealth);

            // Random.Range excludes the upper bound, so any pattern can be drawn; at least one
            // pattern is required.
            _currentEnemyPattern = _gameModeSettings.EnemyPatterns[Random.Range(0, _gameModeSettings.EnemyPatterns.Length)];

            GrantInitialUnits();
        }

        /// <summary>
        /// Grants the initial units to the player and sets up the game state for the start of a new game.
        /// </summary>
        private void GrantInitialUnits()
        {
            // Enemies are spawned before the pattern is applied, so the distributor sees all of
            // them.
            CharacterSpawner.Instance.SpawnEnemyCharacters(_gameModeSettings.InitialEnemyUnits);
            EnemyPatternDistributor.DistributeEnemyUnits(_currentEnemyPattern);
            _playerShopsLeft = _gameModeSettings.InitialPlayerUnits;
            // Marks the opening shops, so LetPlayerShop offers only new characters until these
            // purchases run out.
            _initialUnits = true;
            LetPlayerShop();
        }

        /// <summary>
        /// Opens the shop for the player to spawn new characters. 
        /// </summary>
        private void LetPlayerShop()
        {
            // The list is reused between shops and cleared first, so stale offers never carry
            // over.
            possibleUpgrades.Clear();

            if (!_initialUnits)
            {
                CalculatePossibleUpgradesForPlayer();
            }

            // The shop stays open while at least one more purchase follows this one: with 3 left
            // it stays open, with 1 left it closes after the click.
            CharacterSpawner.Instance.SpawnPlayerCharacters(
                possibleUpgrades,
                _gameModeSettings.PositiveLinkEffectPoints,
                _gameModeSettings.NegativeLinkEffectPoints,
                _playerShopsLeft > 1
            );
        }

        /// <summary>
        /// Calculate the possible upgrades the player can choose from after a round in the shop.
        /// </summary>
        private void CalculatePossibleUpgradesForPlayer()
        {
            // Free positions are counted from the bench alone, before the player-grid characters
            // join the pool of upgrade candidates.
            List<GameCharacter> characters = new List<GameCharacter>(GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Bench));
            int availableCharPositions = GridManager.Instance.PlayerBench.Length - characters.Count;
            characters.AddRange(GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Player));

            //Calculate the chance for upgradable characters
            int upgradesCount = CalculateNumberOfUpgradesForPlayer(characters.Count, availableCharPositions);

            // The same character can be drawn more than once, and each draw becomes its own offer.
            for (int i = 0; i < upgradesCount; i++)
            {
                //Using the same character multiple times to spawn increased chances for characters previously spawned multiple times.
                GameCharacter character = characters[Random.Range(0, characters.Count)];
                // The player distribution always yields at least one level.
                int upgradeLevels = CalculateUpgradeLevels(_gameModeSettings.PlayerUpgradeLevelsDistribution);
                possibleUpgrades.Add(new CharacterUpgradeContainer(character, upgradeLevels));
            }
        }

        /// <summary>
        /// Calculates the number of upgrades for the player based on the current number of available character slots and the total number of upgradeable characters.
        /// </summary>
        /// <param name="currentCharCount">The amount of characters, which can be upgradeed.</param>
        /// <param name="availableCharPositions">The amount of free character slots on the bench.</param>
        /// <returns>The calculated number of upgrades for the player.</returns>
        private int CalculateNumberOfUpgradesForPlayer(int currentCharCount, int availableCharPositions)
        {
            // Guarantees enough upgrade offers that the new characters filling the rest of the
            // three shop slots fit on the bench. With one free bench cell, minUpgrades is 2 and
            // only one slot can still hold a new character.
            int minUpgrades = Mathf.Max(0, 3 - availableCharPositions);
            float probabilityForUpgrade = CalculateUpgradeProbability(currentCharCount);
            int upgrades = minUpgrades;
            //Assume, that there are always 3 characters to upgrade at least
            for (int i = 3 - minUpgrades; i > 0; i--)
            {
                // Each of the 3 - minUpgrades open slots independently becomes an upgrade with
                // this probability; with five free cells and a probability of 0.3, anywhere from
                // zero to three upgrades result.
                if (Random.value < probabilityForUpgrade)
                {
                    upgrades++;
                }
            }
            return upgrades;
        }

        /// <summary>
        /// Calculates the probability of an upgrade applied to the games characters based on the number of characters.
        /// </summary>
        /// <param name="currentCharCount">The number of characters.</param>
        /// <returns>The probability of an upgrade applied to the current unit pool.</returns>
        private float CalculateUpgradeProbability(int currentCharCount)
        {
            // Picks the y of the last entry whose x does not exceed the character count, so the
            // table must be ascending in x. With entries (0, 0), (4, 0.3) and (8, 0.6), 5
            // characters give 0.3. A count below the first x, or an empty table, gives 0.
            float probabilityForUpgrade = 0;
            for (int i = 0; i < _gameModeSettings.UpgradeProbabilities.Length; i++)
            {
                if (currentCharCount < _gameModeSettings.UpgradeProbabilities[i].x)
                {
                    break;
                }
                probabilityForUpgrade = _gameModeSettings.UpgradeProbabilities[i].y;
            }
            return probabilityForUpgrade;
        }

        /// <summary>
        /// Calculates the number of upgrade levels based on the given upgrade levels distribution.
        /// </summary>
        /// <param name="upgradeLevelsDistribution">An array representing the upgrade levels distribution.</param>
        /// <returns>The calculated number of upgrade levels.</returns>
        private int CalculateUpgradeLevels(int[] upgradeLevelsDistribution)
        {
            int upgradeLevels = 1;
            // Walks the percent table like a cumulative distribution over a roll from 0 to 99.
            // With [60, 30, 10], a roll of 75 passes the first entry (75 ≥ 60, remainder 15) and
            // stops at the second (15 < 30), giving 2 levels. If the entries sum to less than 100,
            // rolls beyond the sum return the array length plus one.
            int randomValue = Random.Range(0, 100);

            for (int i = 0; i < upgradeLevelsDistribution.Length; i++)
            {
                if (randomValue < upgradeLevelsDistribution[i])
                {
                    break;
                }
                randomValue -= upgradeLevelsDistribution[i];
                upgradeLevels++;
            }
            return upgradeLevels;
        }

        /// <summary>
        /// Handles the event when a shop button is clicked.
        /// </summary>
        /// <param name="buttonIndex">The index of the shop button that was clicked.</param>
        private void ShopMenu_OnShopButtonClicked(int buttonIndex)
        {
            // Every click consumes a purchase, including the last one.
            _playerShopsLeft--;
            if (_playerShopsLeft > 0)
            {
                // Reopening waits a frame because LetPlayerShop overwrites the spawner's shop
                // slots, which CharacterSpawner's handler for this same click still has to read.
                // Reopening at once could replace the bought offer before it is placed or
                // upgraded.
                StartCoroutine(DelayPlayerShopNextFrame());
                return;
            }

            // After the last opening purchase, later shops may include upgrade offers.
            _initialUnits = false;
        }

        /// <summary>
        /// Coroutine method that delays the execution of LetPlayerShop() by one frame.
        /// </summary>
        /// <returns>An IEnumerator object.</returns>
        private IEnumerator DelayPlayerShopNextFrame()
        {
            yield return null;
            LetPlayerShop();
        }

        /// <summary>
        /// Event handler for when a battle is completed.
        /// </summary>
        /// <param name="result">The result of the battle.</param>
        private void BattleController_OnBattleCompleted(BattleResult result)
        {
            // Example: 3 enemy survivors with a factor of 1.5 deal ceil(4.5) = 5 damage to the
            // player.
            PlayerHealth -= Mathf.CeilToInt(BattleController.Instance.EnemyCharsCount * _gameModeSettings.EnemyDamageFactor);
            EnemyHealth -= Mathf.CeilToInt(BattleController.Instance.PlayerCharsCount * _gameModeSettings.PlayerDamageFactor);
            GameHUDController.Instance.UpdateHealthValues(PlayerHealth, EnemyHealth);

            // The enemy check comes first, so when both sides drop to zero or below in the same
            // battle, the player wins.
            if (EnemyHealth <= 0)
            {
                // The game-over paths return without rewards or a new shop.
                GridManager.Instance.ResetGrid();
                SelectionManager.Instance.TogglePlayerInteraction(false);
                MusicAudioController.Instance.TransitionToGameOver(true);
                OnGameOver?.Invoke(true);
                return;
            }

            if (PlayerHealth <= 0)
            {
                GridManager.Instance.ResetGrid();
                SelectionManager.Instance.TogglePlayerInteraction(false);
                MusicAudioController.Instance.TransitionToGameOver(false);
                OnGameOver?.Invoke(false);
                return;
            }

            DistributeRewards(result);
        }
        /// <summary>
        /// Distributes rewards to the player or the enemy after a battle based on the result.
        /// </summary>
        /// <param name="result">The result of the battle.</param>
        private void DistributeRewards(BattleResult result)
        {
            // Example: 3 rewards per round with a factor of 0.5 give the enemy floor(1.5) = 1
            // reward. The winner adds WinRewardBonus, and any other result gives no bonus.
            int enemyRewards = Mathf.FloorToInt(_gameModeSettings.RewardsPerRound * _gameModeSettings.EnemyRewardFactor);
            int playerRewards = _gameModeSettings.RewardsPerRound;

            if (result == BattleResult.EnemyWin)
            {
                enemyRewards += _gameModeSettings.WinRewardBonus;
            }
            else if (result == BattleResult.PlayerWin)
            {
                playerRewards += _gameModeSettings.WinRewardBonus;
                // A new enemy pattern is drawn only after a player win; it takes effect when
                // ApplyEnemyRewards rearranges the enemies.
                _currentEnemyPattern = _gameModeSettings.EnemyPatterns[Random.Range(0, _gameModeSettings.EnemyPatterns.Length)];
            }

            ApplyEnemyRewards(enemyRewards);
            // The player's rewards become the number of purchases in the next shop phase.
            _playerShopsLeft = playerRewards;
            // The enemy is rewarded at once, while the player's shop opens after the configured
            // delay.
            StartCoroutine(DelayPostRoundShop());
        }

        /// <summary>
        /// Coroutine to delay the shop post round after a specified amount of time.
        /// </summary>
        private IEnumerator DelayPostRoundShop()
        {
            yield return new WaitForSeconds(_shopDelayAfterRound);
            LetPlayerShop();
        }

        /// <summary>
        /// Applies rewards to the enemy by upgrading characters or spawning new characters.
        /// </summary>
        /// <param name="numberOfRewards">The number of rewards to apply.</param>
        private void ApplyEnemyRewards(int numberOfRewards)
        {
            // The candidate list is taken once and grows with new spawns, so the upgrade
            // probability for later rewards follows the growing count.
            List<GameCharacter> characters = new List<GameCharacter>(GridManager.Instance.GetCharactersOnGrid(GridOwnerType.Enemy));
            for (int i = 0; i < numberOfRewards; i++)
            {
                //Calculate the upgrade based on the characters count.
                float probabilityForUpgrade = CalculateUpgradeProbability(characters.Count);

                if (Random.value < probabilityForUpgrade)
                {
                    //Using the same character multiple times to spawn increased chances for characters previously spawned multiple times.
                    GameCharacter character = characters[Random.Range(0, characters.Count)];
                    int upgradeLevels = CalculateUpgradeLevels(_gameModeSettings.EnemyUpgradeLevelsDistribution);
                    character.Upgrade(upgradeLevels);
                } 
                else
                {
                    //Spawn new character otherwise
                    GameCharacter character = CharacterSpawner.Instance.SpawnEnemyCharacter();
                    // The last reward's spawn is not added because no later iteration reads the
                    // list; a null return from a full field is never added.
                    if (i != numberOfRewards - 1 && character != null)
                    {
                        characters.Add(character);
                    }
                }
            }
            // Rearrangement runs once after all rewards, so newly spawned enemies also receive
            // pattern positions.
            EnemyPatternDistributor.DistributeEnemyUnits(_currentEnemyPattern);
        }
    }
}
