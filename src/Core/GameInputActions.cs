/*
 * The game's input actions, in the shape the Input System generates from an input actions asset:
 * one Player map with LeftMouseButton (a button on the left mouse button), Look (a value on the
 * pointer position) and Menu (a button on Escape), a PlayerActions wrapper to enable the map and
 * route its callbacks, and the IPlayerActions interface those callbacks go to.
 */
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem;

namespace Brisatix.BRAREVIO.Core
{
    /// <summary>
    /// Owns the Player action map and hands out its wrapper.
    /// </summary>
    public class GameInputActions : IDisposable
    {
        private readonly InputActionMap _player;
        private readonly InputAction _playerLeftMouseButton;
        private readonly InputAction _playerLook;
        private readonly InputAction _playerMenu;
        private readonly List<IPlayerActions> _playerActionsCallbackInterfaces = new List<IPlayerActions>();

        public GameInputActions()
        {
            _player = new InputActionMap("Player");
            _playerLeftMouseButton = _player.AddAction("LeftMouseButton", InputActionType.Button, "<Mouse>/leftButton");
            _playerLook = _player.AddAction("Look", InputActionType.Value, "<Pointer>/position");
            _playerMenu = _player.AddAction("Menu", InputActionType.Button, "<Keyboard>/escape");
        }

        public PlayerActions Player => new PlayerActions(this);

        public void Dispose()
        {
            _player.Dispose();
        }

        #region Player
        /// <summary>
        /// Wraps the Player map: enables it and routes every phase of its actions to callbacks.
        /// </summary>
        public struct PlayerActions
        {
            private readonly GameInputActions _wrapper;

            public PlayerActions(GameInputActions wrapper)
            {
                _wrapper = wrapper;
            }

            public InputAction LeftMouseButton => _wrapper._playerLeftMouseButton;
            public InputAction Look => _wrapper._playerLook;
            public InputAction Menu => _wrapper._playerMenu;

            public InputActionMap Get() => _wrapper._player;

            public void Enable() => Get().Enable();

            public void Disable() => Get().Disable();

            /// <summary>
            /// Subscribes the instance to the started, performed and canceled phases of each
            /// action, once.
            /// </summary>
            public void AddCallbacks(IPlayerActions instance)
            {
                if (instance == null || _wrapper._playerActionsCallbackInterfaces.Contains(instance))
                {
                    return;
                }

                _wrapper._playerActionsCallbackInterfaces.Add(instance);
                LeftMouseButton.started += instance.OnLeftMouseButton;
                LeftMouseButton.performed += instance.OnLeftMouseButton;
                LeftMouseButton.canceled += instance.OnLeftMouseButton;
                Look.started += instance.OnLook;
                Look.performed += instance.OnLook;
                Look.canceled += instance.OnLook;
                Menu.started += instance.OnMenu;
                Menu.performed += instance.OnMenu;
                Menu.canceled += instance.OnMenu;
            }
        }

        /// <summary>
        /// Receives the Player map's actions.
        /// </summary>
        public interface IPlayerActions
        {
            void OnLeftMouseButton(InputAction.CallbackContext context);
            void OnLook(InputAction.CallbackContext context);
            void OnMenu(InputAction.CallbackContext context);
        }
        #endregion
    }
}
