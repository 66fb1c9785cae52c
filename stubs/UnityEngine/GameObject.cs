/*
 * Stands in for the Unity engine: GameObject, Component, Behaviour, MonoBehaviour and Transform.
 * A GameObject holds its components, the first being its Transform, and is active in the
 * hierarchy only when it and every parent are active. Adding a component honours
 * RequireComponent and wakes the component at once when its object is active, as Unity does.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// An object in the scene: a name, a layer, a tag, an active flag and a list of components.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private bool _activeSelf;

        public GameObject(string name = "GameObject") : this(name, true)
        {
        }

        internal GameObject(string name, bool active)
        {
            this.name = name;
            _activeSelf = active;
            transform = (Transform)Attach(new Transform());
            Engine.Register(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";
        public bool activeSelf => _activeSelf;
        public bool activeInHierarchy => _activeSelf && !destroyed && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        #region Activation
        public void SetActive(bool value)
        {
            if (_activeSelf == value)
            {
                return;
            }

            if (value)
            {
                _activeSelf = true;
                Engine.Activate(this);
            }
            else
            {
                Engine.Deactivate(this);
                _activeSelf = false;
            }
        }
        #endregion

        #region Components
        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent required in type.GetCustomAttributes<RequireComponent>(true))
            {
                if (GetComponent(required.RequiredType) == null)
                {
                    AddComponent(required.RequiredType);
                }
            }

            Component component = Attach((Component)Activator.CreateInstance(type, true));
            if (component is MonoBehaviour behaviour && activeInHierarchy)
            {
                Engine.Wake(behaviour);
            }

            return component;
        }

        internal Component Attach(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            return component;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component component in components)
            {
                if (type.IsInstanceOfType(component) && !component.destroyed)
                {
                    return component;
                }
            }

            return null;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        /// <summary>
        /// Searches this object and then its children depth first, skipping inactive objects.
        /// </summary>
        public T GetComponentInChildren<T>()
        {
            if (!activeInHierarchy)
            {
                return default;
            }

            T found = GetComponent<T>();
            foreach (Transform child in transform.children)
            {
                if (found == null)
                {
                    found = child.gameObject.GetComponentInChildren<T>();
                }
            }

            return found;
        }
        #endregion
    }

    /// <summary>
    /// A part attached to a GameObject.
    /// </summary>
    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public string tag => gameObject.tag;

        public override string name
        {
            get => gameObject?.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObject.TryGetComponent(out component);

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();
    }

    /// <summary>
    /// A component that the engine drives.
    /// </summary>
    public class Behaviour : Component
    {
    }

    /// <summary>
    /// A script: the engine sends it Awake, OnEnable, Start, Update, OnDisable and OnDestroy, and
    /// runs its coroutines.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;
        internal bool enabledNotified;
        internal bool started;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine);

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.done = true;
            }
        }
    }

    /// <summary>
    /// Position and rotation of an object, relative to its parent.
    /// </summary>
    public sealed class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Transform parent { get; private set; }

        public Vector3 position
        {
            get => parent is null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent is null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent is null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent is null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public void SetParent(Transform newParent, bool worldPositionStays = true)
        {
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            parent?.children.Remove(this);
            parent = newParent;
            parent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPosition;
                rotation = worldRotation;
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            localRotation *= Quaternion.Euler(xAngle, yAngle, zAngle);
        }
    }
}
