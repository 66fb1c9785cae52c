/*
 * Creates characters from randomly chosen definitions and puts them on grid cells that GridManager
 * reports as free. Enemy characters are spawned active, placed straight onto the first free enemy
 * cell and turned to face the player side. Player characters are offered through the shop.
 * SpawnPlayerCharacters fills the three shop slots, upgrade offers first and new inactive
 * characters after, and hands them to ShopMenuController. When a shop button is clicked, the
 * handler reads that same slot array, so the slots must stay unchanged until the click has been
 * handled.
 */
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.UI;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Brisatix.BRAREVIO.Gameplay
{
    /// <summary>
    /// This class is responsible for spawning characters on the game grid. It manages the spawning of both enemy and player characters.
    /// </summary>
    public class CharacterSpawner : MonoBehaviour
    {
        private static CharacterSpawner _instance;
        /// <summary>
        /// Lazily resolved singleton: if Awake has not set it yet, the first read searches the
        /// scene with FindAnyObjectByType, so other components can reach the spawner whatever their
        /// Awake order.
        /// </summary>
        public static CharacterSpawner Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindAnyObjectByType<CharacterSpawner>();
                }
                return _instance;
            }
            private set => _instance = value;
        }
        /// <summary>
        /// Gets or sets the list of character definitions that can be spawned.
        /// </summary>
        [SerializeField] private List<CharacterDefinition> _characterDefinitions;

        /// <summary>
        /// Array of characters, which can be bought in the shop.
        /// </summary>
        private CharacterUpgradeContainer[] _charsInShop = new CharacterUpgradeContainer[3];

        private void Awake()
        {
            // Only the first instance is stored; a later instance leaves the reference alone and
            // is not destroyed.
            if (_instance == null)
            {
                _instance = this;
            }
        }

        private void OnEnable()
        {
            // ShopMenuController must already exist when this component is enabled, because this
            // line dereferences its Instance without a check.
            ShopMenuController.Instance.OnShopButtonClicked += ShopMenuController_OnShopButtonClicked;
        }

        private void OnDisable()
        {
            if (ShopMenuController.Instance != null)
            {
                ShopMenuController.Instance.OnShopButtonClicked -= ShopMenuController_OnShopButtonClicked;
            }
        }
        /// <summary>
        /// Handles the event when a shop button is clicked.
        /// </summary>
        /// <param name="index">The index of the clicked shop button.</param>
        private void ShopMenuController_OnShopButtonClicked(int index)
        {
            // Every slot is visited: the chosen one is placed or upgraded, and the others are
            // cleaned up.
            for (int i = 0; i < _charsInShop.Length; i++)
            {
                //Place or upgrade the character person the player bought.
                if (i == index)
                {
                    //Place the character by spawnig a new one if it is an ordinary character.
                    if (_charsInShop[i].Levels == 0)
                    {
                        // New characters always go to the bench, never directly onto the player
                        // grid.
                        GridElement emptyGridElement = GridManager.Instance.GetFirstEmptyGridElement(GridOwnerType.Bench);
                        if (emptyGridElement == null)
                        {
                            Debug.LogError("Cannot spawn new player character, the bench is full!");
                            //Just delete the character, or it is quite bugged behind the shop :D
                            Destroy(_charsInShop[i].Character.gameObject);
                            continue;
                        }

                        // PlaceCharacter also activates the character, which the shop spawned
                        // inactive.
                        PlaceCharacter(_charsInShop[i].Character, emptyGridElement);
                    }
                    else
                    {
                        //Upgrade the character, otherwise
                        _charsInShop[i].Character.Upgrade(_charsInShop[i].Levels);
                    }
                    // Skips the cleanup below for the chosen slot.
                    continue;
                }
                
                //Destroy all other characters, which were not chosen by the player.
                if (_charsInShop[i].Levels == 0)
                {
                    // Only new characters are destroyed; an unchosen upgrade offer refers to a
                    // character already on the board, so that character stays untouched.
                    Destroy(_charsInShop[i].Character.gameObject);
                }
            }
        }

        /// <summary>
        /// Spawn a specified number of enemy characters on the grid.
        /// </summary>
        /// <param name="count">The number of enemy characters to spawn.</param>
        /// <returns>A list of the spawned enemy characters.</returns>
        public List<GameCharacter> SpawnEnemyCharacters(int count)
        {
            List<GameCharacter> spawnedCharacters = new List<GameCharacter>();
            // A count of zero or less returns an empty list. Once the enemy field is full, each
            // remaining iteration logs an error and adds nothing, so the list can be shorter than
            // count.
            for (int i = 0; i < count; i++)
            {
                GameCharacter character = SpawnEnemyCharacter();
                if (character != null)
                {
                    spawnedCharacters.Add(character);
                }
            }
            return spawnedCharacters;
        }

        /// <summary>
        /// Spawn a random enemy character on the grid.
        /// </summary>
        /// <returns>The spawned enemy character.</returns>
        public GameCharacter SpawnEnemyCharacter()
        {
            // The free cell is checked before spawning, so no character object is created when the
            // enemy field is full.
            GridElement emptyGridElement = GridManager.Instance.GetFirstEmptyGridElement(GridOwnerType.Enemy);
            if (emptyGridElement == null)
            {
                Debug.LogError("Cannot spawn new enemy character, the enemy field is full!");
                return null;
            }

            // Enemies never carry link effect points, and the object is created active.
            GameCharacter character = SpawnCharacter(true, false, 0, 0);
            PlaceCharacter(character, emptyGridElement);
            return character;
        }

        /// <summary>
        /// Spawns player characters in the shop UI.
        /// </summary>
        /// <param name="possibleUpgrades">A list of possible character upgrades.</param>
        /// <param name="positiveLinkEffectPoints">The points for positive link effects of the new spawned characters.</param>
        /// <param name="negativeLinkEffectPoints">The points for negative link effects of the new spawned characters.</param>
        /// <param name="letShopOpen">A flag indicating whether to keep the shop open.</param>
        public void SpawnPlayerCharacters(List<CharacterUpgradeContainer> possibleUpgrades, int positiveLinkEffectPoints = 0, int negativeLinkEffectPoints = 0, bool letShopOpen = false)
        {
            // Upgrade offers fill the first slots and new characters the rest. For example, with
            // one upgrade, slot 0 is the upgrade and slots 1 and 2 are freshly spawned player
            // characters. Upgrades beyond the third are ignored.
            for (int i = 0; i < _charsInShop.Length; i++)
            {
                if (i < possibleUpgrades.Count)
                {
                    _charsInShop[i] = possibleUpgrades[i];
                    continue;
                }
                // New shop characters are created inactive, so they stay hidden until they are
                // bought and placed.
                _charsInShop[i] = new CharacterUpgradeContainer(SpawnCharacter(false, true, positiveLinkEffectPoints, negativeLinkEffectPoints), 0);
            }
            // The array itself is passed, the same one the click handler later reads.
            ShopMenuController.Instance.ShowShop(_charsInShop, letShopOpen);
        }

        /// <summary>
        /// Spawns a character.
        /// </summary>
        /// <param name="enabled">A flag indicating whether the character should be spawned as activated.</param>
        /// <param name="isPlayerCharacter">Indicates if the character is a player character.</param>
        /// <param name="positiveLinkEffectPoints">The number of positive link effect points for the character.</param>
        /// <param name="negativeLinkEffectPoints">The number of negative link effect points for the character.</param>
        /// <returns>The spawned game character.</returns>
        private GameCharacter SpawnCharacter(bool enabled, bool isPlayerCharacter, int positiveLinkEffectPoints, int negativeLinkEffectPoints)
        {
            // Random.Range with int bounds excludes the upper bound, so every definition has an
            // equal chance; the list needs at least one definition.
            CharacterDefinition characterDefinition = _characterDefinitions[Random.Range(0, _characterDefinitions.Count)];
            GameObject characterObj = Instantiate(characterDefinition.CharacterPrefab);
            
            if (!characterObj.TryGetComponent<GameCharacter>(out GameCharacter characterGameObject))
            {
                Debug.LogError("The character prefab does not have a GameCharacter component.");
                // DestroyImmediate removes the instance at once, and the null return tells callers
                // that nothing was spawned.
                DestroyImmediate(characterObj);
                return null;
            }
            characterGameObject.Initialize(characterDefinition, isPlayerCharacter, positiveLinkEffectPoints, negativeLinkEffectPoints);
            characterGameObject.gameObject.SetActive(enabled);
            return characterGameObject;
        }

        /// <summary>
        /// Places a character on the game grid at the specified position.
        /// </summary>
        /// <param name="character">The character to be placed on the grid.</param>
        /// <param name="position">The grid coordinates of the position to place the character.</param>
        private void PlaceCharacter(GameCharacter character, GridElement position)
        {
            // An occupied cell is refused with an error, and the character is left as it was.
            if (position.Character != null)
            {
                Debug.LogError("Trying to place a character on an occupied field.");
                return;
            }

            // Activation comes before the move, so a shop character spawned inactive becomes
            // visible at its new cell.
            character.gameObject.SetActive(true);
            character.MoveToGridPosition(position, true);

            if (position.GamePosition.GridOwner == GridOwnerType.Enemy)
            {
                // Enemy characters turn half a circle around the vertical axis to face the player
                // side.
                character.transform.Rotate(0, 180, 0);
            }
            //Set the default rotation after the rotation
            character.AnimationController.CacheDefaultRotation();
        }
    }
}
