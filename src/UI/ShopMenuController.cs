/*
 * Owns the shop menu. It creates one ShopButtonController per button with the item class, shows
 * three options on request and hides the menu after a pick unless told to stay open. Button clicks
 * arrive as indices through the controllers and are re-raised as OnShopButtonClicked before the
 * menu decides whether to hide. OnMenuEnabled reports every show and hide to listeners.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brisatix.BRAREVIO.Gameplay;
using Brisatix.BRAREVIO.Utility;
using UnityEngine;
using UnityEngine.UIElements;

namespace Brisatix.BRAREVIO.UI
{
    public class ShopMenuController : MonoBehaviour
    {
        /// <summary>
        /// Found in the scene on first access if Awake has not yet stored an instance.
        /// </summary>
        public static ShopMenuController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindAnyObjectByType<ShopMenuController>();
                }
                return _instance;
            }
            private set
            {
                _instance = value;
            }
        }
        private static ShopMenuController _instance;

        public event Action<bool> OnMenuEnabled;
        public event Action<int> OnShopButtonClicked;

        private const string MenuHiddenClassName = "hideMenu";
        private const string ShopButtonClassName = "itemButton";

        [SerializeField]
        private UIDocument _shopMenuUIDocument;

        private VisualElement _root;
        private List<Button> _shopButtons;
        private List<ShopButtonController> _shopButtonControllers = new List<ShopButtonController>();

        /// <summary>
        /// Set by each ShowShop call and read on every click.
        /// </summary>
        private bool _stayOpen;

        private void Awake()
        {
            // The first instance to wake keeps the static slot; a later instance leaves it
            // unchanged.
            if (_instance == null)
            {
                _instance = this;
            }
            _root = _shopMenuUIDocument.rootVisualElement;
            // Buttons are gathered in visual tree order, and that order becomes each controller's
            // index.
            _shopButtons = _root.Query<Button>(className: ShopButtonClassName).ToList();

            int i = 0;
            foreach (Button button in _shopButtons)
            {
                ShopButtonController shopButtonController = new ShopButtonController(button, i++);
                shopButtonController.OnButtonClicked += ShopButton_OnButtonClicked;
                _shopButtonControllers.Add(shopButtonController);
            }

            // The menu starts hidden, so OnMenuEnabled(false) is already raised during Awake.
            HideShop();
        }

        private void ShopButton_OnButtonClicked(int buttonIndex)
        {
            // The pick is raised before any hide, so listeners handle the index while the menu is
            // still shown.
            OnShopButtonClicked?.Invoke(buttonIndex);
            if (!_stayOpen)
            {
                HideShop();
            }
        }

        public void ShowShop(CharacterUpgradeContainer[] availableOptions, bool stayOpen = false)
        {
            _root.EnableInClassList(MenuHiddenClassName, false);
            _stayOpen = stayOpen;

            // Only the first three options and the first three controllers are used. With fewer
            // than three options, the error is logged and the remaining buttons keep their
            // previous contents.
            for (int i = 0; i < 3; i++)
            {
                if (availableOptions.Length <= i)
                {
                    Debug.LogError($"Shop requires three options, but only {availableOptions.Length} were provided. Button setup will be incomplete.");
                    break;
                }

                _shopButtonControllers[i].SetupButton(availableOptions[i]);
            }

            OnMenuEnabled?.Invoke(true);
        }

        public void HideShop()
        {
            _root.EnableInClassList(MenuHiddenClassName, true);
            OnMenuEnabled?.Invoke(false);
        }
    }
}
