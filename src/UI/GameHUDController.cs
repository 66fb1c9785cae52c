/*
 * Drives the battle HUD. It wires the start-battle button, the pause button, the game-speed slider
 * and the health and character-stats displays, and registers itself as the singleton. It hides
 * itself while the main menu is open and re-enables the start button whenever a battle completes
 * or the menu closes. It feeds slider positions into BattleController.Instance.ActionDelay.
 */
using Brisatix.BRAREVIO.Audio;
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.Gameplay;
using UnityEngine;
using UnityEngine.UIElements;

namespace Brisatix.BRAREVIO.UI
{
    /// <summary>
    /// Handles GameHUD interaction.
    /// </summary>
    public class GameHUDController : MonoBehaviour
    {
        /// <summary>
        /// The singleton instance.
        /// </summary>
        public static GameHUDController Instance { get; private set; }

        private const string CharacterStatsViewClassName = "CharacterStatsView";
        private const string CharacterStatsViewDisabledClassName = "characterStatsViewDisabled";
        private const string StartFightButtonName = "StartFightButton";
        private const string PauseMenuButtonName = "PauseMenuButton";
        private const string GameSpeedSliderName = "GameSpeedSlider";
        private const string PlayerHealthTextName = "PlayerHealth";
        private const string EnemyHealthTextName = "EnemyHealth";
        private const string HideTag = "hide";

        /// <summary>
        /// Its root is queried in Awake, so it must be assigned in the Inspector.
        /// </summary>
        [SerializeField]
        private UIDocument _GameHUDUIDocument;

        [Header("Settings")]
        [SerializeField]
        private string _fightButtonEnabledText = "Start Battle";
        [SerializeField]
        private string _fightButtonDisabledText = "Battle ongoing";
        /// <summary>
        /// Each slider position indexes this array, and entry 0 is applied at startup.
        /// </summary>
        [SerializeField]
        private float[] _gameSpeedValues;

        private VisualElement _root;
        private VisualElement _characterStatsView;
        private Button _startFightButton;
        private Button _pauseMenuButton;
        private TextElement _playerHealthText;
        private TextElement _enemyHealthText;
        private SliderInt _gameSpeedSlider;

        private void Awake()
        {
            // The first instance to wake becomes the singleton; a later instance still wires its
            // own UI but does not replace it.
            if (Instance == null)
            {
                Instance = this;
            }

            _root = _GameHUDUIDocument.rootVisualElement;
            _characterStatsView = _root.Q<VisualElement>(CharacterStatsViewClassName);
            _startFightButton = _root.Q<Button>(StartFightButtonName);
            _startFightButton.clicked += OnStartFightButtonClicked;
            _pauseMenuButton = _root.Q<Button>(PauseMenuButtonName);
            _pauseMenuButton.clicked += OnPauseMenuButtonClicked;
            _playerHealthText = _root.Q<TextElement>(PlayerHealthTextName);
            _enemyHealthText = _root.Q<TextElement>(EnemyHealthTextName);
            _gameSpeedSlider = _root.Q<SliderInt>(GameSpeedSliderName);

            // The slider covers indices 0 to Length-1; three speeds give positions 0, 1 and 2.
            _gameSpeedSlider.highValue = _gameSpeedValues.Length - 1;
            _gameSpeedSlider.value = 0;
            _gameSpeedSlider.RegisterValueChangedCallback(eventValues => OnGameSpeedChanged(eventValues.newValue));
            // The value is set before the callback is registered, so speed 0 is applied by an
            // explicit call. This requires BattleController.Instance to exist during Awake.
            OnGameSpeedChanged(0);

            // The HUD starts hidden, as if the main menu had just opened.
            MainMenuController_OnMainMenuToggled(true);
        }

        private void OnEnable()
        {
            // Subscribes on every enable; BattleController.Instance must already exist here.
            BattleController.Instance.OnBattleCompleted += BattleController_OnBattleCompleted;
            MainMenuController.OnMainMenuToggled += MainMenuController_OnMainMenuToggled;
        }

        private void OnDisable()
        {
            // The null check covers the battle controller having been destroyed before this
            // component is disabled.
            if (BattleController.Instance != null)
            {
                BattleController.Instance.OnBattleCompleted -= BattleController_OnBattleCompleted;
            }
            MainMenuController.OnMainMenuToggled -= MainMenuController_OnMainMenuToggled;
        }

        private void OnStartFightButtonClicked()
        {
            UIAudioTrigger.TriggerUIAudio();
            BattleController.Instance.StartBattle();
            // The button stays disabled until the battle-completed event restores it.
            _startFightButton.SetEnabled(false);
            _startFightButton.text = _fightButtonDisabledText;
        }

        private void OnPauseMenuButtonClicked()
        {
            UIAudioTrigger.TriggerUIAudio();
            PauseMenuController.Instance.TogglePauseMenu(true);
        }

        private void OnGameSpeedChanged(int speedIndex)
        {
            // The value stored is the array entry at the slider index, not the index itself.
            BattleController.Instance.ActionDelay = _gameSpeedValues[speedIndex];
        }

        private void BattleController_OnBattleCompleted(BattleResult result)
        {
            _startFightButton.SetEnabled(true);
            _startFightButton.text = _fightButtonEnabledText;
        }

        private void MainMenuController_OnMainMenuToggled(bool enabled)
        {
            // The HUD is hidden while the main menu is shown and visible while it is closed.
            _root.EnableInClassList(HideTag, enabled);
            if (!enabled)
            {
                // When the menu closes, the start button is reset as if a battle had just ended,
                // so each new game begins with it enabled.
                BattleController_OnBattleCompleted(BattleResult.None);
            }
        }

        /// <summary>
        /// Shows the character stats UI.
        /// </summary>
        /// <param name="character">The character to show.</param>
        public void ShowCharacterStatsView(GameCharacter character)
        {
            _characterStatsView.RemoveFromClassList(CharacterStatsViewDisabledClassName);
            // Setting the data source lets the stats view's bindings read from this character.
            _characterStatsView.dataSource = character;
        }

        /// <summary>
        /// Hides the character stats UI.
        /// </summary>
        public void HideCharacterStatsView()
        {
            // Hiding only adds the disabled class; the previous data source stays attached.
            _characterStatsView.AddToClassList(CharacterStatsViewDisabledClassName);
        }

        /// <summary>
        /// Updates the health values displayed.
        /// </summary>
        /// <param name="playerHealth">The player's health.</param>
        /// <param name="enemyHealth">The enemy's health.</param>
        public void UpdateHealthValues(int playerHealth, int enemyHealth)
        {
            _playerHealthText.text = playerHealth.ToString();
            _enemyHealthText.text = enemyHealth.ToString();
        }
    }
}
