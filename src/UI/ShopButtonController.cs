/*
 * Wraps one shop button from the shop UI document and fills it with a shop option. The constructor
 * stores the button and its index, hooks the button's clicked event and looks up all child
 * elements by name, so SetupButton can only be used after construction. A click plays the UI sound
 * and raises OnButtonClicked with the stored index, which ShopMenuController forwards. SetupButton
 * writes the character's stats, then shows either the new-unit label or the upgrade label with
 * signed per-stat upgrade amounts, depending on the option's level count.
 */
using System;
using Brisatix.BRAREVIO.Audio;
using Brisatix.BRAREVIO.Character;
using Brisatix.BRAREVIO.Gameplay;
using UnityEngine.UIElements;

namespace Brisatix.BRAREVIO.UI
{
    public class ShopButtonController
    {
        /// <summary>
        /// Raised with the index given at construction, not with any value read from the button
        /// itself.
        /// </summary>
        public event Action<int> OnButtonClicked;

        private const string UnitShopLabelName = "UnitShopLabel";
        private const string UpgradeShopLabelName = "UpgradeShopLabel";
        private const string CharacterNameTextName = "CharacterName";
        private const string CharacterPreviewImageName = "CharacterPreview";
        /// <summary>
        /// Stat element names are built as prefix plus suffix. For example, Health + StatValue
        /// gives HealthStatValue, and Health + StatUpgradeValue gives HealthStatUpgradeValue.
        /// </summary>
        private const string StatsNameSuffix = "StatValue";
        private const string StatsUpgradeNameSuffix = "StatUpgradeValue";
        private const string HealthStatNamePrefix = "Health";
        private const string AttackStatNamePrefix = "Attack";
        private const string InitiativeStatNamePrefix = "Initiative";
        private const string AttackRangeValueTextName = "RangePatternValue";
        private const string LinkEffectValueTextName = "LinkEffectValue";

        /// <summary>
        /// Class toggled to hide either of the two shop labels or the three upgrade value texts.
        /// </summary>
        private const string ElementHiddenClassName = "upgradeHidden";

        private Button _button;
        private int _buttonIndex;

        private VisualElement _characterShopTag;
        private VisualElement _upgradeShopTag;
        private TextElement _characterNameText;
        private Image _characterPreviewImage;
        private TextElement _healthValueText;
        private TextElement _attackValueText;
        private TextElement _initiativeValueText;
        private TextElement _attackRangeValueText;
        private TextElement _linkEffectValueText;
        private TextElement _healthValueUpgradeText;
        private TextElement _attackValueUpgradeText;
        private TextElement _initiativeValueUpgradeText;

        public ShopButtonController(Button button, int buttonIndex)
        {
            _button = button;
            _buttonIndex = buttonIndex;

            // Subscribed once for the controller's lifetime; this class never unsubscribes it.
            _button.clicked += HandleButtonClicked;

            InitializeButtonElements();

            _buttonIndex = buttonIndex;
        }

        private void HandleButtonClicked()
        {
            UIAudioTrigger.TriggerUIAudio();
            OnButtonClicked?.Invoke(_buttonIndex);
        }

        /// <summary>
        /// Q searches only the descendants of this button, so each button needs its own children
        /// with these exact names.
        /// </summary>
        private void InitializeButtonElements()
        {
            _characterShopTag = _button.Q<VisualElement>(UnitShopLabelName);
            _upgradeShopTag = _button.Q<VisualElement>(UpgradeShopLabelName);
            _characterNameText = _button.Q<TextElement>(CharacterNameTextName);
            _characterPreviewImage = _button.Q<Image>(CharacterPreviewImageName);
            _healthValueText = _button.Q<TextElement>(HealthStatNamePrefix + StatsNameSuffix);
            _attackValueText = _button.Q<TextElement>(AttackStatNamePrefix + StatsNameSuffix);
            _initiativeValueText = _button.Q<TextElement>(InitiativeStatNamePrefix + StatsNameSuffix);
            _attackRangeValueText = _button.Q<TextElement>(AttackRangeValueTextName);
            _linkEffectValueText = _button.Q<TextElement>(LinkEffectValueTextName);
            _healthValueUpgradeText = _button.Q<TextElement>(HealthStatNamePrefix + StatsUpgradeNameSuffix);
            _attackValueUpgradeText = _button.Q<TextElement>(AttackStatNamePrefix + StatsUpgradeNameSuffix);
            _initiativeValueUpgradeText = _button.Q<TextElement>(InitiativeStatNamePrefix + StatsUpgradeNameSuffix);
        }

        /// <summary>
        /// The name, preview and base stat texts are always written. Only the label visibility and
        /// the upgrade texts depend on Levels.
        /// </summary>
        public void SetupButton(CharacterUpgradeContainer shopOption)
        {
            _characterNameText.text = shopOption.Character.GetCharacterName();
            _characterPreviewImage.sprite = shopOption.Character.CharacterDefinition.CharacterPreviewSprite;
            _healthValueText.text = shopOption.Character.GetMaxHealth().ToString();
            _attackValueText.text = shopOption.Character.GetAttack().ToString();
            _initiativeValueText.text = shopOption.Character.GetInitiative().ToString();
            _attackRangeValueText.text = shopOption.Character.AttackPatternType.GetString();
            _linkEffectValueText.text = shopOption.Character.LinkEffect.ToString();

            // Zero or negative Levels means a new unit: the unit label shows, and the upgrade
            // label and all three upgrade texts are hidden. Otherwise the option is an upgrade, so
            // the labels swap and the upgrade texts are shown and filled in.
            if (shopOption.Levels <= 0)
            {
                _upgradeShopTag.EnableInClassList(ElementHiddenClassName, true);
                _characterShopTag.EnableInClassList(ElementHiddenClassName, false);
                _healthValueUpgradeText.EnableInClassList(ElementHiddenClassName, true);
                _attackValueUpgradeText.EnableInClassList(ElementHiddenClassName, true);
                _initiativeValueUpgradeText.EnableInClassList(ElementHiddenClassName, true);
            }
            else
            {
                _upgradeShopTag.EnableInClassList(ElementHiddenClassName, false);
                _characterShopTag.EnableInClassList(ElementHiddenClassName, true);
                _healthValueUpgradeText.EnableInClassList(ElementHiddenClassName, false);
                _attackValueUpgradeText.EnableInClassList(ElementHiddenClassName, false);
                _initiativeValueUpgradeText.EnableInClassList(ElementHiddenClassName, false);

                // All three amounts are computed from the same Levels value by the character
                // definition. The initiative text shows the turn-delay amount.
                int healthUpgrade = shopOption.Character.CharacterDefinition.HealthUpgradeForLevels(shopOption.Levels);
                int attackUpgrade = shopOption.Character.CharacterDefinition.AttackUpgradeForLevels(shopOption.Levels);
                int initiativeUpgrade = shopOption.Character.CharacterDefinition.TurnDelayUpgradeForLevels(shopOption.Levels);
                _healthValueUpgradeText.text = GetUpgradeText(healthUpgrade);
                _attackValueUpgradeText.text = GetUpgradeText(attackUpgrade);
                _initiativeValueUpgradeText.text = GetUpgradeText(initiativeUpgrade);
            }
        }

        /// <summary>
        /// Adds an explicit plus sign for zero and positive amounts, since negative numbers already
        /// carry a minus sign. For example, 3 gives "+3", 0 gives "+0" and -2 gives "-2".
        /// </summary>
        private string GetUpgradeText(int upgradeAmount)
        {
            if (upgradeAmount >= 0)
            {
                return $"+{upgradeAmount}";
            }
            return $"{upgradeAmount}";
        }
    }
}
