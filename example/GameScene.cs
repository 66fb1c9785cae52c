/*
 * The game's scene and assets, built as the editor would have saved them. The constructor makes
 * the assets (game modes, character definitions, enemy patterns, views and placeholder art and
 * sound), which a caller may adjust before Load. Load builds the scene: camera, grid, drag plane,
 * game controllers, music, UI documents and the inactive prefabs the scripts instantiate, with the
 * inspector's field values and event wiring. Art and sound are blank placeholders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Brisatix.BRAREVIO.Audio;
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.Core;
using Brisatix.BRAREVIO.Gameplay;
using Brisatix.BRAREVIO.Testing;
using Brisatix.BRAREVIO.UI;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

namespace Example
{
    /// <summary>
    /// Builds the game's assets and scene.
    /// </summary>
    public sealed class GameScene
    {
        /// <summary>
        /// Layer index that Build names "Grid" and puts the grid element prefab on, so the grid
        /// tiles' colliders sit on their own layer.
        /// </summary>
        public const int GridLayer = 6;
        /// <summary>
        /// Layer index that Build names "DragPlane" and gives to the large flat collider under the
        /// grid.
        /// </summary>
        public const int DragPlaneLayer = 7;

        /// <summary>
        /// View assets keyed by the bare view name, filled once in the constructor; Document and
        /// CharacterPrefab look names up here, so a name outside the constructor's list throws
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, VisualTreeAsset> _views = new Dictionary<string, VisualTreeAsset>();

        /// <summary>
        /// EnemyPatterns is assigned first because Mode reads that property; building the modes
        /// before it would store null as each mode's patterns.
        /// </summary>
        public GameScene()
        {
            // Each pattern stores its two arrays as FrontRowPriorities and BackRowPriorities in
            // the order written; the two patterns differ in the order of the y values and in the
            // back row's x (2 for Wall, 1 for Flanks).
            EnemyPatterns = new[]
            {
                Pattern("Wall", new[] { new Vector2Int(3, 1), new Vector2Int(3, 2), new Vector2Int(3, 0), new Vector2Int(3, 3) }, new[] { new Vector2Int(2, 1), new Vector2Int(2, 2), new Vector2Int(2, 0), new Vector2Int(2, 3) }),
                Pattern("Flanks", new[] { new Vector2Int(3, 0), new Vector2Int(3, 3), new Vector2Int(3, 1), new Vector2Int(3, 2) }, new[] { new Vector2Int(1, 0), new Vector2Int(1, 3), new Vector2Int(1, 1), new Vector2Int(1, 2) })
            };
            // Positive link effect points strengthen the enemy a unit faces, negative ones weaken it.
            Easy = Mode("Easy", 12, 6, 1.5f, 0.5f, 0, 3, 2, 0.5f);
            // The arguments follow Mode's parameters; for Hard that is player health 8, enemy
            // health 12, player damage factor 1, enemy damage factor 1.5, 2 positive and 1
            // negative link points, 4 initial enemy units and an enemy reward factor of 1.5.
            Medium = Mode("Medium", 10, 10, 1, 1, 1, 2, 3, 1);
            Hard = Mode("Hard", 8, 12, 1, 1.5f, 2, 1, 4, 1.5f);
            Impossible = Mode("Impossible", 5, 20, 0.5f, 2, 3, 0, 6, 2);
            // The numbers are health, attack and turn delay, in that order.
            CharacterDefinitions = new List<CharacterDefinition>
            {
                Character("Knight", AttackPatternType.Melee, 120, 25, 4),
                Character("Berserker", AttackPatternType.MeleeAOE, 100, 18, 5),
                Character("Spearman", AttackPatternType.Midrange, 90, 20, 4),
                Character("Archer", AttackPatternType.Longrange, 70, 22, 3)
            };
            // These names serve as the .uxml file names, the _views keys and the GameObject names
            // Document gives its UI objects.
            foreach (string view in new[] { "MainMenu", "GameHUD", "ShopMenu", "PauseMenu", "RoundEnd", "WinLoseMenu", "HealthBar" })
            {
                // Only the path is resolved here, against the program's base directory, so the
                // files sit under UI/Views beside the executable.
                _views[view] = new VisualTreeAsset(Path.Combine(AppContext.BaseDirectory, "UI", "Views", view + ".uxml"));
            }
        }

        #region Assets
        public GameModeSettings Easy { get; }
        public GameModeSettings Medium { get; }
        public GameModeSettings Hard { get; }
        public GameModeSettings Impossible { get; }
        public List<CharacterDefinition> CharacterDefinitions { get; }
        public EnemyPatternDefinition[] EnemyPatterns { get; }
        /// <summary>
        /// The numbers are lengths in seconds; Clip turns them into mono samples at 44100 per
        /// second, so Battle1 is 90 × 44100 = 3,969,000 samples and Click is 0.2 × 44100 = 8820.
        /// </summary>
        public AudioClip[] BattleMusic { get; } = { Clip("Battle1", 90), Clip("Battle2", 75) };
        public AudioClip WinMusic { get; } = Clip("Win", 20);
        public AudioClip DefeatMusic { get; } = Clip("Defeat", 20);
        public AudioClip ClickSound { get; } = Clip("Click", 0.2f);

        /// <summary>
        /// Only the arguments vary between modes: every mode gets 3 initial player units, 2 rewards
        /// per round, a win bonus of 1 and the same upgrade tables, and all four share the one
        /// EnemyPatterns array.
        /// </summary>
        private GameModeSettings Mode(string name, int playerHealth, int enemyHealth, float playerDamageFactor, float enemyDamageFactor, int positiveLinkEffectPoints, int negativeLinkEffectPoints, int initialEnemyUnits, float enemyRewardFactor)
        {
            GameModeSettings settings = ScriptableObject.CreateInstance<GameModeSettings>();
            settings.name = name;
            return settings.Set("PlayerHealth", playerHealth).Set("EnemyHealth", enemyHealth)
                .Set("PlayerDamageFactor", playerDamageFactor).Set("EnemyDamageFactor", enemyDamageFactor)
                .Set("PositiveLinkEffectPoints", positiveLinkEffectPoints).Set("NegativeLinkEffectPoints", negativeLinkEffectPoints)
                .Set("InitialPlayerUnits", 3).Set("InitialEnemyUnits", initialEnemyUnits)
                .Set("RewardsPerRound", 2).Set("EnemyRewardFactor", enemyRewardFactor).Set("WinRewardBonus", 1)
                .Set("UpgradeProbabilities", new[] { new Vector2(0, 0), new Vector2(3, 0.25f), new Vector2(6, 0.5f) })
                .Set("PlayerUpgradeLevelsDistribution", new[] { 70, 25, 5 })
                .Set("EnemyUpgradeLevelsDistribution", new[] { 70, 25, 5 })
                .Set("EnemyPatterns", EnemyPatterns);
        }

        /// <summary>
        /// The definition's _characterPrefab is not set here; Build adds it, since the prefab can
        /// only be made while the scene is being built.
        /// </summary>
        private static CharacterDefinition Character(string name, AttackPatternType attackPattern, int health, int attack, int turnDelay)
        {
            CharacterDefinition definition = ScriptableObject.CreateInstance<CharacterDefinition>();
            definition.name = name;
            return definition.Set("_characterName", name).Set("_attackPatternType", attackPattern)
                .Set("_startingStats", Stats(health, attack, turnDelay)).Set("_upgradeStats", Stats(health / 5, attack / 5, 0))
                .Set("_characterPreviewSprite", new Sprite { name = name + "Preview" })
                .Set("_attackAudios", Clip(name + "Attack", 0.5f)).Set("_deathAudios", Clip(name + "Death", 1));
        }

        private static CharacterStats Stats(int health, int attack, int turnDelay)
        {
            // Each call makes a new stats object, so starting and upgrade stats are never the same
            // instance.
            return ScriptableObject.CreateInstance<CharacterStats>().Set("_health", health).Set("_attack", attack).Set("_turnDelay", turnDelay);
        }

        private static EnemyPatternDefinition Pattern(string name, Vector2Int[] frontRow, Vector2Int[] backRow)
        {
            EnemyPatternDefinition pattern = ScriptableObject.CreateInstance<EnemyPatternDefinition>();
            pattern.name = name;
            return pattern.Set("FrontRowPriorities", frontRow).Set("BackRowPriorities", backRow);
        }

        /// <summary>
        /// A blank clip of the given length.
        /// </summary>
        private static AudioClip Clip(string name, float seconds) => AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
        #endregion

        #region Scene
        /// <summary>
        /// Loads the scene in place of the current one.
        /// </summary>
        public void Load() => Engine.LoadScene(Build);

        /// <summary>
        /// Runs inside Engine.LoadScene, so nothing created here gets Awake or OnEnable until this
        /// method returns and the root objects are activated.
        /// </summary>
        private void Build()
        {
            // Layer names are assigned by index into the engine's name table each time the scene
            // is built.
            LayerMask.layerNames[GridLayer] = "Grid";
            LayerMask.layerNames[DragPlaneLayer] = "DragPlane";
            Material defaultMaterial = new Material { name = "Default" };

            // The Prefabs root is made inactive before any child is added, so LoadScene's
            // activation skips the grid element and character prefabs; they only serve as
            // templates to copy.
            Transform prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            GameObject gridElementPrefab = Child(prefabs, "GridElement", Vector3.zero);
            gridElementPrefab.layer = GridLayer;
            gridElementPrefab.AddComponent<BoxCollider>().size = new Vector3(2, 0.2f, 2);
            gridElementPrefab.AddComponent<GridElement>();
            // The tile uses the same Material instance that GridManager receives as
            // _defaultMaterial.
            Child(gridElementPrefab.transform, "Tile", Vector3.zero).AddComponent<SkinnedMeshRenderer>().material = defaultMaterial;
            foreach (CharacterDefinition definition in CharacterDefinitions)
            {
                definition.Set("_characterPrefab", CharacterPrefab(prefabs, definition));
            }

            GameObject mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
            mainCamera.AddComponent<Camera>().orthographicSize = 11;
            mainCamera.transform.position = new Vector3(-3.375f, 20, 6.75f);
            mainCamera.transform.rotation = Quaternion.Euler(90, 0, 0);

            GameObject grid = new GameObject("Grid");
            // GridGenerator gets the prefab's GridElement component rather than its GameObject.
            grid.AddComponent<GridGenerator>().Set("_gridPrefab", gridElementPrefab.GetComponent<GridElement>());
            grid.AddComponent<GridManager>().Set("_defaultMaterial", defaultMaterial)
                .Set("_highlightedMaterial", new Material { name = "Hover" }).Set("_selectedMaterial", new Material { name = "Selected" })
                .Set("_attackAreaMaterial", new Material { name = "AttackArea" }).Set("_linkEffectMaterial", new Material { name = "LinkEffect" })
                .Set("_attackAndLinkEffectMaterial", new Material { name = "AttackAndLinkEffect" });

            GameObject dragPlane = new GameObject("DragPlane") { layer = DragPlaneLayer };
            // The drag plane is centred under the camera, half a unit below the grid's origin,
            // with a 100 × 100 collider extending well past the grid.
            dragPlane.transform.position = new Vector3(-3.375f, -0.5f, 6.75f);
            dragPlane.AddComponent<BoxCollider>().size = new Vector3(100, 0.1f, 100);

            GameObject game = new GameObject("Game");
            game.AddComponent<GameStateController>();
            BattleController battle = game.AddComponent<BattleController>();
            game.AddComponent<CharacterSpawner>().Set("_characterDefinitions", CharacterDefinitions);
            game.AddComponent<SelectionManager>();
            game.AddComponent<InputsHandler>();
            game.AddComponent<TestCharacterSpawner>().Set("_gridGenerator", grid.GetComponent<GridGenerator>());

            // One curve instance serves as both the fade-in and fade-out curve.
            AnimationCurve linear = AnimationCurve.Linear(0, 0, 1, 1);
            new GameObject("Music").AddComponent<MusicAudioController>().Set("_battleMusicClips", BattleMusic)
                .Set("_winMusicClip", WinMusic).Set("_defeatMusicClip", DefeatMusic)
                .Set("_fadeInDuration", 2f).Set("_fadeInCurve", linear).Set("_fadeOutDuration", 3f).Set("_fadeOutCurve", linear)
                .Set("_clipDelay", 1f).Set("_preparationPhaseVolume", 0.4f).Set("_battlePhaseVolume", 0.8f).Set("_volumeFadeDuration", 1f);
            new GameObject("UIAudio").AddComponent<UIAudioTrigger>().Set("_uiSound", ClickSound);

            MainMenuController mainMenu = Document<MainMenuController>("MainMenu", "_mainMenuUIDocument")
                .Set("_easyGameMode", Easy).Set("_mediumGameMode", Medium).Set("_hardGameMode", Hard).Set("_impossibleGameMode", Impossible);
            Document<GameHUDController>("GameHUD", "_GameHUDUIDocument").Set("_gameSpeedValues", new[] { 1f, 0.5f, 0.25f });
            ShopMenuController shop = Document<ShopMenuController>("ShopMenu", "_shopMenuUIDocument");
            Document<RoundEndUIController>("RoundEnd", "_roundEndUIDocument");

            // Listeners run in the order added: stop the battle, reset the grid, hide the shop,
            // then open the main menu; it needs battle, the grid manager, shop and mainMenu to
            // exist, so it comes after them.
            UnityEvent pauseToMainMenu = new UnityEvent();
            pauseToMainMenu.AddListener(battle.InterruptBattle);
            pauseToMainMenu.AddListener(grid.GetComponent<GridManager>().ResetGrid);
            pauseToMainMenu.AddListener(shop.HideShop);
            pauseToMainMenu.AddListener(mainMenu.OpenMainMenu);
            Document<PauseMenuController>("PauseMenu", "_pauseMenuUIDocument").Set("_onMainMenuClicked", pauseToMainMenu);

            WinLoseMenuController winLose = Document<WinLoseMenuController>("WinLoseMenu", "_winLoseUIDocument");
            // The win/lose controller's event is assigned directly instead of through Set, and its
            // only listener reopens the main menu.
            winLose.OnMainMenuButtonClickedEvent = new UnityEvent();
            winLose.OnMainMenuButtonClickedEvent.AddListener(mainMenu.OpenMainMenu);
        }

        /// <summary>
        /// A unit: its scripts, a model, an attack effect and a health bar above it.
        /// </summary>
        private GameObject CharacterPrefab(Transform prefabs, CharacterDefinition definition)
        {
            // The prefab is named after the definition's character name and parented under the
            // inactive Prefabs root, so it never wakes.
            GameObject prefab = Child(prefabs, definition.CharacterName, Vector3.zero);
            prefab.AddComponent<GameCharacter>();
            Child(prefab.transform, "Model", Vector3.zero).AddComponent<SkinnedMeshRenderer>().material = new Material { name = definition.CharacterName };
            // The animation controller is looked up, not added, so it has to be present on the
            // object after AddComponent<GameCharacter>; if it is missing, GetComponent returns
            // null and Set throws on the null target.
            prefab.GetComponent<CharacterAnimationController>().Set("_attackVFX", Child(prefab.transform, "AttackVFX", Vector3.zero).AddComponent<ParticleSystem>());
            // The health bar sits 2.5 units above the unit; its UIDocument is also looked up
            // rather than added, and it shows the shared HealthBar view.
            Child(prefab.transform, "HealthBar", new Vector3(0, 2.5f, 0)).AddComponent<CharacterHealthBarController>().GetComponent<UIDocument>().visualTreeAsset = _views["HealthBar"];
            return prefab;
        }

        private static GameObject Child(Transform parent, string name, Vector3 localPosition)
        {
            GameObject child = new GameObject(name);
            // With worldPositionStays false, the next line's position is taken relative to the
            // parent.
            child.transform.SetParent(parent, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        /// <summary>
        /// A UI document showing the view of that name, and its controller.
        /// </summary>
        private T Document<T>(string name, string documentField) where T : MonoBehaviour
        {
            // The object takes the view's name, which is also the _views key, while documentField
            // names each controller's own field for its UIDocument.
            GameObject gameObject = new GameObject(name);
            UIDocument document = gameObject.AddComponent<UIDocument>();
            document.visualTreeAsset = _views[name];
            return gameObject.AddComponent<T>().Set(documentField, document);
        }
        #endregion
    }

    /// <summary>
    /// Sets serialized fields as the inspector does.
    /// </summary>
    public static class Serialized
    {
        /// <summary>
        /// Sets the field of that name, or the backing field of the property of that name, and
        /// returns the target.
        /// </summary>
        public static T Set<T>(this T target, string member, object value)
        {
            // Covers private fields too, which is why every serialized name in GameScene can be
            // reached.
            const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            // Walks up the base types because GetField does not return private fields declared on
            // a base class.
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                // The second lookup finds the compiler's backing field of an auto-property, so a
                // property name such as "PlayerHealth" works where no plain field has that name.
                FieldInfo field = type.GetField(member, Flags) ?? type.GetField($"<{member}>k__BackingField", Flags);
                if (field != null)
                {
                    // SetValue throws ArgumentException when the value cannot be stored in the
                    // field's type.
                    field.SetValue(target, value);
                    return target;
                }
            }

            // Reached when no type in the chain declares the member, such as a misspelled name;
            // the message names the target's runtime type.
            throw new MissingFieldException(target.GetType().Name, member);
        }
    }
}
