/*
 * Shows the round summary panel whenever the battle controller reports a finished battle. Awake
 * caches the panel and its three text elements from the UI document. OnEnable subscribes to
 * BattleController.OnBattleCompleted, and OnDisable unsubscribes. The handler removes the hide
 * class, writes the result message and both sides' unit counts read from the controller, then
 * starts a coroutine that adds the hide class back once the display duration has passed.
 */
using System.Collections;
using Brisatix.BRAREVIO.Gameplay;
using Brisatix.BRAREVIO.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Brisatix.BRAREVIO.UI
{
    public class RoundEndUIController : MonoBehaviour
    {
        private const string RoundEndElementsName = "RoundEndElements";
        private const string RoundEndResultTextName = "RoundEndResult";
        private const string PlayerUnitsCountTextName = "PlayerUnitsCount";
        private const string EnemyUnitsCountTextName = "EnemyUnitsCount";
        /// <summary>
        /// Class whose presence the code uses to hide the panel; it is removed to show it and added
        /// again to hide it.
        /// </summary>
        private const string HideTag = "hide";

        [SerializeField]
        private UIDocument _roundEndUIDocument;
        [Header("Settings")]
        [SerializeField]
        private string _playerWonString = "You won this round!";
        [SerializeField]
        private string _enemyWonString = "You lost this round!";
        [SerializeField]
        private string _drawString = "Draw!";
        /// <summary>
        /// Seconds the summary stays on screen.
        /// </summary>
        [SerializeField]
        private float _displayDuration = 3f;

        private VisualElement _root;
        private VisualElement _roundEndElements;
        private TextElement _roundResultText;
        private TextElement _playerUnitsCountText;
        private TextElement _enemyUnitsCountText;

        /// <summary>
        /// The lookups run in Awake, which Unity calls before OnEnable, so every element is cached
        /// before the subscription can deliver a result.
        /// </summary>
        private void Awake()
        {
            _root = _roundEndUIDocument.rootVisualElement;
            _roundEndElements = _root.Q<VisualElement>(RoundEndElementsName);
            _roundResultText = _root.Q<TextElement>(RoundEndResultTextName);
            _playerUnitsCountText = _root.Q<TextElement>(PlayerUnitsCountTextName);
            _enemyUnitsCountText = _root.Q<TextElement>(EnemyUnitsCountTextName);
        }

        private void OnEnable()
        {
            BattleController.Instance.OnBattleCompleted += BattleController_OnBattleCompleted;
        }

        private void OnDisable()
        {
            // During teardown the controller object may already be destroyed. Unity's overloaded
            // null check then skips the unsubscribe instead of touching a dead object.
            if (BattleController.Instance != null)
            {
                BattleController.Instance.OnBattleCompleted -= BattleController_OnBattleCompleted;
            }
        }

        private void BattleController_OnBattleCompleted(BattleResult result)
        {
            _roundEndElements.EnableInClassList(HideTag, false);
            // BattleResult.None, which the battle controller raises for a cancelled battle, has no
            // arm of its own and falls to the default message.
            _roundResultText.text = result switch
            {
                BattleResult.PlayerWin => _playerWonString,
                BattleResult.Draw => _drawString,
                BattleResult.EnemyWin => _enemyWonString,
                _ => "Unknown battle result!"
            };
            // These are the survivors at the end of the battle, because the controller lowers each
            // count on every death.
            _playerUnitsCountText.text = BattleController.Instance.PlayerCharsCount.ToString();
            _enemyUnitsCountText.text = BattleController.Instance.EnemyCharsCount.ToString();

            StartCoroutine(DelayMenuHide());
        }

        private IEnumerator DelayMenuHide()
        {
            // Waits the display duration before the hide class is added back to the panel.
            yield return new WaitForSeconds(_displayDuration);
            _roundEndElements.EnableInClassList(HideTag, true);
        }
    }
}
