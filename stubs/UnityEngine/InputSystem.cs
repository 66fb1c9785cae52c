/*
 * Stands in for the Unity Input System. An InputAction is bound to one control path, such as
 * <Mouse>/leftButton, and while enabled it raises started, performed and canceled as that control
 * changes: a button starts and performs when pressed and cancels when released; a value action
 * starts on its first change, performs on each change and cancels back at its default. The
 * console sets the controls through InputDevices, in place of a mouse and keyboard.
 */
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public enum InputActionType
    {
        Value,
        Button
    }

    /// <summary>
    /// One action bound to one control.
    /// </summary>
    public sealed class InputAction
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        private readonly InputActionType _type;
        private readonly string _binding;
        private bool _inProgress;

        public InputAction(string name = null, InputActionType type = default, string binding = null)
        {
            this.name = name;
            _type = type;
            _binding = binding;
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }
        public bool enabled => enabledActions.Contains(this);

        public void Enable()
        {
            if (!enabled)
            {
                enabledActions.Add(this);
            }
        }

        public void Disable() => enabledActions.Remove(this);

        /// <summary>
        /// Reacts to its control taking a new value.
        /// </summary>
        internal void OnControlChanged(string controlPath, object value)
        {
            if (controlPath != _binding)
            {
                return;
            }

            bool actuated = _type == InputActionType.Button ? (float)value >= 0.5f : !Equals(value, Activator.CreateInstance(value.GetType()));
            if (actuated && (!_inProgress || _type == InputActionType.Value))
            {
                if (!_inProgress)
                {
                    _inProgress = true;
                    started?.Invoke(new CallbackContext(InputActionPhase.Started, value));
                }

                performed?.Invoke(new CallbackContext(InputActionPhase.Performed, value));
            }
            else if (!actuated && _inProgress)
            {
                _inProgress = false;
                canceled?.Invoke(new CallbackContext(InputActionPhase.Canceled, value));
            }
        }

        public readonly struct CallbackContext
        {
            private readonly InputActionPhase _phase;
            private readonly object _value;

            internal CallbackContext(InputActionPhase phase, object value)
            {
                _phase = phase;
                _value = value;
            }

            public bool started => _phase == InputActionPhase.Started;
            public bool performed => _phase == InputActionPhase.Performed;
            public bool canceled => _phase == InputActionPhase.Canceled;

            public T ReadValue<T>() where T : struct => _value is T value ? value : default;
        }
    }

    public enum InputActionPhase
    {
        Started,
        Performed,
        Canceled
    }

    /// <summary>
    /// A named set of actions, enabled and disabled together.
    /// </summary>
    public sealed class InputActionMap : IDisposable
    {
        private readonly List<InputAction> _actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }

        public InputAction AddAction(string name, InputActionType type = default, string binding = null)
        {
            InputAction action = new InputAction(name, type, binding);
            _actions.Add(action);
            return action;
        }

        public void Enable() => _actions.ForEach(action => action.Enable());

        public void Disable() => _actions.ForEach(action => action.Disable());

        public void Dispose() => Disable();
    }

    /// <summary>
    /// The state of the mouse, pointer and keyboard controls, set by the console.
    /// </summary>
    internal static class InputDevices
    {
        internal static void Set(string controlPath, object value)
        {
            foreach (InputAction action in InputAction.enabledActions.ToArray())
            {
                action.OnControlChanged(controlPath, value);
            }
        }
    }
}
