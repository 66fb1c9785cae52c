/*
 * Shows the end-of-game win or lose screen and returns to the menu on request. Awake caches the
 * elements, wires the main menu button and hides the screen. While enabled, the component listens
 * to the static GameStateController.OnGameOver event. On game over, the parent is shown with the
 * win or lose class and only the matching group is visible. The main menu button plays UI audio,
 * switches the music to the menu, raises the inspector event and hides the screen again.
 */
using Brisatix.BRAREVIO.Audio;
using Brisatix.BRAREVIO.Gameplay;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UIElements;

namespace Brisatix.BRAREVIO.UI
{
    public class WinLoseMenuController : MonoBehaviour
    {
        private const string WinParentTag = "parentWin";
        private const string LoseParentTag = "parentLose";
        private const string HideTag = "hide";
        private const string WinLoseParentName = "WinLoseParent";
        private const string WinElementsName = "WinElements";
        private const string LoseElementsName = "LoseElements";
        private const string MainMenuButtonName = "MainMenuButton";

        [SerializeField]
        private UIDocument _winLoseUIDocument;

        /// <summary>
        /// Wired in the inspector; its listeners run before the screen is hidden.
        /// </summary>
        public UnityEvent OnMainMenuButtonClickedEvent;

        private VisualElement _root;
        private VisualElement _winLoseParent;
        private VisualElement _winElements;
        private VisualElement _loseElements;
        private Button _mainMenuButton;

        private void Awake()
        {
            _root = _winLoseUIDocument.rootVisualElement;
            _winLoseParent = _root.Q<VisualElement>(WinLoseParentName);
            _winElements = _root.Q<VisualElement>(WinElementsName);
            _loseElements = _root.Q<VisualElement>(LoseElementsName);
            _mainMenuButton = _root.Q<Button>(MainMenuButtonName);

            _mainMenuButton.clicked += OnMainMenuButtonClicked;
            _winLoseParent.EnableInClassList(HideTag, true);
        }

        private void OnEnable()
        {
            // OnGameOver is static, so the handler must be removed in OnDisable to stop a disabled
            // or destroyed component from still being called.
            GameStateController.OnGameOver += GameStateController_OnGameOver;
        }

        private void OnDisable()
        {
            GameStateController.OnGameOver -= GameStateController_OnGameOver;
        }

        private void OnMainMenuButtonClicked()
        {
            Debug.Log("Main Menu Button clicked.");
            UIAudioTrigger.TriggerUIAudio();
            MusicAudioController.Instance.TransitionToMenu();

            OnMainMenuButtonClickedEvent?.Invoke();
            _winLoseParent.EnableInClassList(HideTag, true);
        }

        private void GameStateController_OnGameOver(bool playerWon)
        {
            OpenWinLoseScreen(playerWon);
        }

        private void OpenWinLoseScreen(bool win)
        {
            _winLoseParent.EnableInClassList(HideTag, false);
            // Exactly one of the two parent classes is set. For example, win true adds parentWin
            // and removes parentLose.
            _winLoseParent.EnableInClassList(WinParentTag, win);
            _winLoseParent.EnableInClassList(LoseParentTag, !win);

            // Opposite visibility: the win group is hidden on a loss, and the lose group is hidden
            // on a win.
            _winElements.EnableInClassList(HideTag, !win);
            _loseElements.EnableInClassList(HideTag, win);
        }
    }
}
