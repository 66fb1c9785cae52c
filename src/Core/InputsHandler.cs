/*
 * Converts the left mouse button into two kinds of event. A press released before the hold
 * threshold raises OnLeftMouseClicked. A press held past it raises OnLeftMouseHeld(true) from
 * Update and OnLeftMouseHeld(false) on release. The input callback records the press time, and
 * Update compares elapsed Time.time against the threshold, so a hold is reported on the first
 * frame at or after it. The latest pointer position is also stored for raycasting, and the menu
 * action is forwarded.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Brisatix.BRAREVIO.Core
{
    /// <summary>
    /// Manages the input events of the Input System
    /// </summary>
    public class InputsHandler : MonoBehaviour, GameInputActions.IPlayerActions
    {
        private static InputsHandler _instance;
        public static InputsHandler Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindAnyObjectByType<InputsHandler>();
                }

                return _instance;
            }
            private set => _instance = value;
        }
        
        /// <summary>
        /// In seconds. With 0.3, a release after 0.2 s is a click, while holding for 0.35 s starts
        /// a drag and the release ends it.
        /// </summary>
        [Range(0.01f, 1f)]
        [SerializeField] private float _mouseButtonHoldThreshold = 0.3f;
        
        private GameInputActions _inputActions;
        private GameInputActions.PlayerActions _playerActions;

        private bool _mouseButtonPressed;
        private bool _isMouseDragging;
        private float _pressStartTime;
        
        public event Action OnLeftMouseClicked;

        public event Action<bool> OnLeftMouseHeld;
        
        public event Action OnMenuPressed;
        
        public Vector2 MousePosition { get; private set; }
        
        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }

            // AddCallbacks routes the Player action map to OnLeftMouseButton, OnLook and OnMenu on
            // this object. The map fires only between OnEnable and OnDisable, and the generated
            // asset is disposed in OnDestroy.
            _inputActions = new GameInputActions();
            _playerActions = _inputActions.Player;
            _playerActions.AddCallbacks(this);
        }
        
        private void OnDestroy()
        {
            _inputActions.Dispose();
        }
        
        private void OnEnable()
        {
            _playerActions.Enable();
        }

        private void OnDisable()
        {
            _playerActions.Disable();
        }

        private void Update()
        {
            HandleMouseDrag();
        }
        
        /// <summary>
        /// Handles the inputs of the mouse drag
        /// </summary>
        private void HandleMouseDrag()
        {
            // _isMouseDragging makes the held(true) event fire only once per press.
            if (_mouseButtonPressed && !_isMouseDragging)
            {
                if (Time.time - _pressStartTime >= _mouseButtonHoldThreshold)
                {
                    _isMouseDragging = true;
                    OnLeftMouseHeld?.Invoke(true);
                }
            }
        }
        
        /// <summary>
        /// Listener for the LeftMouseButton pressed and held input action.
        /// If the mouse is pressed for a small amount of time it triggers a click, otherwise it continuously triggers a drag event.
        /// </summary>
        /// <param name="context">Context of the input system</param>
        public void OnLeftMouseButton(InputAction.CallbackContext context)
        {
            // started and canceled are checked separately rather than with else, and started
            // resets the drag flag so every press begins as a possible click.
            if (context.started)
            {
                _mouseButtonPressed = true;
                _isMouseDragging = false;
                _pressStartTime = Time.time;
            }

            if (context.canceled)
            {
                _mouseButtonPressed = false;
                
                // A release after a hold never also raises a click.
                if(_isMouseDragging)
                    OnLeftMouseHeld?.Invoke(false);
                else
                    OnLeftMouseClicked?.Invoke();
            }
        }
        
        /// <summary>
        /// Listener for the Look input action to store the mouse position
        /// </summary>
        /// <param name="context">Context of the Input System</param>
        public void OnLook(InputAction.CallbackContext context)
        {
            MousePosition = context.ReadValue<Vector2>();
        }
        
        /// <summary>
        /// Listener for the Menu input action to trigger the event that opens the menu stage
        /// </summary>
        /// <param name="context">Context of the Input System</param>
        public void OnMenu(InputAction.CallbackContext context)
        {
            // Only the performed phase raises the event, so one press opens the menu once.
            if (context.performed)
            {
                OnMenuPressed?.Invoke();
            }
        }
    }
}
