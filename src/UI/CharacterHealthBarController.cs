/*
 * Shows or hides a character's health bar and sets how much of it is filled from a percentage
 * between 0 and 100. The bar starts hidden when the component is enabled.
 */
using Brisatix.BRAREVIO.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Brisatix.BRAREVIO.UI
{
    /// <summary>
    /// Updates the HealthBar.
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public class CharacterHealthBarController : MonoBehaviour
    {
        /// <summary>
        /// Element name looked up in the UXML; the controller expects it to be present.
        /// </summary>
        private const string HealthBarFillName = "HealthBarFill";
        private const string HideTag = "hide";

        private UIDocument _uiDocument;
        private VisualElement _root;
        private VisualElement _healthBarFill;

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
        }

        private void OnEnable()
        {
            _root = _uiDocument.rootVisualElement;
            _healthBarFill = _root.Q<VisualElement>(HealthBarFillName);
            // Every enable starts with the bar hidden until the first update.
            _root.EnableInClassList(HideTag, true);
        }

        /// <summary>
        /// Updates the health bar.
        /// </summary>
        /// <param name="percentage">The percentage of health remaining.</param>
        public void UpdateHealthBar(float percentage)
        {
            // The bar is hidden at 0 or less and at 100 or more, so it is visible only while
            // health is strictly between those values.
            if (percentage <= 0f || percentage >= 100f)
            {
                // Disable
                _root.EnableInClassList(HideTag, true);
                return;
            }
            _root.EnableInClassList(HideTag, false);
            // The fill's right inset is the missing share: 30 gives right 70%, leaving the left
            // 30% filled. The input is on a 0–100 scale, not 0–1.
            _healthBarFill.style.right = Length.Percent(100f - percentage);
        }
    }
}
