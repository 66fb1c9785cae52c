/*
 * Runs the main menu, which has a start view and a difficulty view that are swapped by class
 * toggles. Choosing a difficulty hides the menu, raises OnMainMenuToggled(false) and starts the
 * game with that difficulty's settings. OpenMainMenu shows the menu again on the start view and
 * raises the event with true.
 */
using Brisatix.BRAREVIO.Audio;
using Brisatix.BRAREVIO.Gameplay;
using System;
using UnityEngine;
using UnityEngine.UIElements;

namespace Brisatix.BRAREVIO.UI
{
    /// <summary>
    /// Controller for the main menu.
    /// </summary>
    public class MainMenuController : MonoBehaviour
    {
        private const string MainMenuStartName = "MainMenuStart";
        private const string MainMenuDifficultySelectionName = "MainMenuDifficulty";

        private const string ToDifficultySelectionButtonName = "StartGameButton";
        
        private const string EasyDifficultyButtonName = "EasyButton";
        private const string MediumDifficultyButtonName = "MediumButton";
        private const string HardDifficultyButtonName = "HardButton";
        private const string ImpossibleDifficultyButtonName = "ImpossibleButton";

        private const string QuitButtonName = "QuitButton";
        private const string ToStartButtonName = "BackToStartButton";
        
        /// <summary>
        /// Each view uses its own hide class, so each toggle changes only the class of its own
        /// view.
        /// </summary>
        private const string HideStartTag = "startHidden";
        private const string HideDifficultyTag = "difficultyHidden";
        private const string HideTag = "hidden";

        /// <summary>
        /// Handles changes in the enabled state of the menu.
        /// </summary>
        public static event Action<bool> OnMainMenuToggled;

        [SerializeField]
        private UIDocument _mainMenuUIDocument;

        [Header("Game Mode Settings")]
        [SerializeField]
        private GameModeSettings _easyGameMode;
        [SerializeField]
        private GameModeSettings _mediumGameMode;
        [SerializeField]
        private GameModeSettings _hardGameMode;
        [SerializeField]
        private GameModeSettings _impossibleGameMode;

        private VisualElement _root;
        
        private VisualElement _startElements;
        private Button _toDifficultyButton;
        private Button _quitGameButton;
        
        private VisualElement _difficultyElements;
        private Button _easyButton;
        private Button _mediumButton;
        private Button _hardButton;
        private Button _impossibleButton;
        private Button _toStartButton;

        private void Awake()
        {
            _root = _mainMenuUIDocument.rootVisualElement;
            
            QueryElements();
            SetupButtons();
        }

        private void QueryElements()
        {
            _startElements = _root.Q<VisualElement>(MainMenuStartName);
            _toDifficultyButton = _root.Q<Button>(ToDifficultySelectionButtonName);
            _quitGameButton = _root.Q<Button>(QuitButtonName);
            
            _difficultyElements = _root.Q<VisualElement>(MainMenuDifficultySelectionName);
            _easyButton = _root.Q<Button>(EasyDifficultyButtonName);
            _mediumButton = _root.Q<Button>(MediumDifficultyButtonName);
            _hardButton = _root.Q<Button>(HardDifficultyButtonName);
            _impossibleButton = _root.Q<Button>(ImpossibleDifficultyButtonName);
            _toStartButton = _root.Q<Button>(ToStartButtonName);
        }

        private void SetupButtons()
        {
            // Passing true shows the difficulty view and hides the start view.
            _toDifficultyButton.clicked += () => ToggleStartView(true);
            _quitGameButton.clicked += () => Application.Quit();

            _easyButton.clicked += () => StartGameWithSettings(_easyGameMode);
            _mediumButton.clicked += () => StartGameWithSettings(_mediumGameMode);
            _hardButton.clicked += () => StartGameWithSettings(_hardGameMode);
            _impossibleButton.clicked += () => StartGameWithSettings(_impossibleGameMode);

            _toStartButton.clicked += () => ToggleStartView(false);
        }

        private void ToggleStartView(bool toDifficulty)
        {
            UIAudioTrigger.TriggerUIAudio();
            // Both classes are set on every call, so exactly one of the two views is visible
            // afterwards.
            _startElements.EnableInClassList(HideStartTag, toDifficulty);
            _difficultyElements.EnableInClassList(HideDifficultyTag, !toDifficulty);
        }

        private void StartGameWithSettings(GameModeSettings settings)
        {
            UIAudioTrigger.TriggerUIAudio();
            // The menu is hidden and listeners are told before the game starts, so the HUD is
            // visible and reset once StartGame runs.
            _root.EnableInClassList(HideTag, true);
            OnMainMenuToggled?.Invoke(false);
            GameStateController.Instance.StartGame(settings);
        }

        /// <summary>
        /// Opens the main menu.
        /// </summary>
        public void OpenMainMenu()
        {
            _root.EnableInClassList(HideTag, false);
            // The menu always reopens on the start view, and ToggleStartView plays the click
            // sound.
            ToggleStartView(false);
            OnMainMenuToggled?.Invoke(true);
        }
        
    }
}
