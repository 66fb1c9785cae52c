/*
 * Shows and hides the pause menu and turns player interaction off while it is open. The instance
 * is found lazily in the scene. The continue button closes the menu, and the main-menu button
 * closes it, switches the music, blocks interaction and raises an Inspector-configured event.
 */
using Brisatix.BRAREVIO.Audio;
using Brisatix.BRAREVIO.Gameplay;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

namespace Brisatix.BRAREVIO.UI
{
    /// <summary>
    /// Controller for the Pause Menu.
    /// </summary>
    public class PauseMenuController : MonoBehaviour
    {
        /// <summary>
        /// The singleton instance.
        /// </summary>
        public static PauseMenuController Instance
        {
            get
            {
                // The first access searches the scene and caches the result in _instance.
                if (_instance == null)
                {
                    _instance = FindAnyObjectByType<PauseMenuController>();
                }
                return _instance;
            }
        }

        private static PauseMenuController _instance;
        
        private const string ContinueButtonName = "ContinueButton";
        private const string MainMenuButtonName = "MainMenuButton";

        private const string HideTag = "hidden";

        [SerializeField]
        private UIDocument _pauseMenuUIDocument;

        /// <summary>
        /// Listeners are set up in the Inspector and invoked when the main-menu button is clicked.
        /// </summary>
        [SerializeField]
        private UnityEvent _onMainMenuClicked;

        private VisualElement _root;
        private Button _continueButton;
        private Button _mainMenuButton;

        private void Awake()
        {
            _root = _pauseMenuUIDocument.rootVisualElement;
            _continueButton = _root.Q<Button>(ContinueButtonName);
            _continueButton.clicked += () => TogglePauseMenu(false);
            _mainMenuButton = _root.Q<Button>(MainMenuButtonName);
            _mainMenuButton.clicked += OnMainMenuButtonClicked;
        }

        private void Start()
        {
            // The menu is hidden at start, which also enables player interaction and plays the
            // click sound.
            TogglePauseMenu(false);
        }

        /// <summary>
        /// Toggles whether the pause menu is visible, and thus whether the game is paused.
        /// </summary>
        /// <param name="enable">True to enable, false to disable.</param>
        public void TogglePauseMenu(bool enable)
        {
            // Showing the menu removes the hide class and disables player selection; hiding it
            // does the reverse.
            _root.EnableInClassList(HideTag, !enable);
            SelectionManager.Instance.TogglePlayerInteraction(!enable);
            if (!enable)
            {
                // The sound plays only when the menu closes; opening it relies on the caller's
                // sound.
                UIAudioTrigger.TriggerUIAudio();
            }
        }

        private void OnMainMenuButtonClicked()
        {
            MusicAudioController.Instance.TransitionToMenu();
            // Closing the menu re-enables interaction, so the next line must follow it to keep
            // players blocked while the main menu takes over.
            TogglePauseMenu(false);
            SelectionManager.Instance.TogglePlayerInteraction(false);
            _onMainMenuClicked?.Invoke();
        }
    }
}
