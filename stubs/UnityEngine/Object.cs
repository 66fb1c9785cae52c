/*
 * Stands in for the Unity engine: the base Object with Unity's null check for destroyed objects,
 * Instantiate, Destroy and FindAnyObjectByType, and ScriptableObject. Instantiate copies the
 * fields Unity serializes (public ones and those marked SerializeField), so runtime state stays
 * behind, and references inside a cloned hierarchy are pointed at the clone's own parts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Base class of everything the engine owns.
    /// </summary>
    public class Object
    {
        /// <summary>
        /// Set once the object is destroyed; from then on it compares equal to null.
        /// </summary>
        internal bool destroyed;

        public virtual string name { get; set; }

        #region Null Check
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = a is null || a.destroyed;
            bool bNull = b is null || b.destroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }

            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => $"{name} ({GetType().Name})";
        #endregion

        #region Creation and Destruction
        /// <summary>
        /// Clones a GameObject hierarchy (given itself or through one of its components) or copies
        /// any other object, such as a ScriptableObject.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            if (original is GameObject || original is Component)
            {
                return (T)CloneHierarchy(original);
            }

            Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
            CopySerializedFields(original, copy, null);
            copy.name = original.name + "(Clone)";
            return (T)copy;
        }

        /// <summary>
        /// Destroys the object at the end of the current frame.
        /// </summary>
        public static void Destroy(Object obj) => Engine.Destroy(obj, false);

        /// <summary>
        /// Destroys the object at once.
        /// </summary>
        public static void DestroyImmediate(Object obj) => Engine.Destroy(obj, true);

        /// <summary>
        /// Returns a component of the type on any active GameObject, or null.
        /// </summary>
        public static T FindAnyObjectByType<T>() where T : Object => Engine.FindAll<T>().FirstOrDefault();
        #endregion

        #region Cloning
        private static Object CloneHierarchy(Object original)
        {
            GameObject source = original as GameObject ?? ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject clone = CloneGameObject(source, map);
            clone.name = source.name + "(Clone)";
            clone.transform.localPosition = source.transform.position;
            clone.transform.localRotation = source.transform.rotation;

            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component && !(pair.Key is Transform))
                {
                    CopySerializedFields(pair.Key, pair.Value, map);
                }
            }

            Engine.Activate(clone);
            return map[original];
        }

        private static GameObject CloneGameObject(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = new GameObject(source.name, source.activeSelf) { layer = source.layer, tag = source.tag };
            map[source] = clone;
            map[source.transform] = clone.transform;
            clone.transform.localPosition = source.transform.localPosition;
            clone.transform.localRotation = source.transform.localRotation;

            foreach (Component component in source.components)
            {
                if (!(component is Transform))
                {
                    map[component] = clone.Attach((Component)Activator.CreateInstance(component.GetType(), true));
                }
            }

            foreach (Transform child in source.transform.children)
            {
                CloneGameObject(child.gameObject, map).transform.SetParent(clone.transform, false);
            }

            return clone;
        }

        /// <summary>
        /// Copies every field Unity would serialize, walking up to Object. References found in the
        /// map are replaced by their clones; arrays and lists are copied element by element.
        /// </summary>
        private static void CopySerializedFields(object source, object target, Dictionary<Object, Object> map)
        {
            for (Type type = source.GetType(); type != typeof(Object); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    bool serialized = (field.IsPublic && !field.IsDefined(typeof(NonSerializedAttribute))) || field.IsDefined(typeof(SerializeField));
                    if (serialized && !field.IsInitOnly)
                    {
                        field.SetValue(target, CopyValue(field.GetValue(source), map));
                    }
                }
            }
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case Object obj when map != null && map.TryGetValue(obj, out Object mapped):
                    return mapped;
                case Array array:
                    Array arrayCopy = (Array)array.Clone();
                    for (int i = 0; i < arrayCopy.Length; i++)
                    {
                        arrayCopy.SetValue(CopyValue(array.GetValue(i), map), i);
                    }

                    return arrayCopy;
                case IList list when value.GetType().IsGenericType:
                    IList listCopy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list)
                    {
                        listCopy.Add(CopyValue(item, map));
                    }

                    return listCopy;
                default:
                    return value;
            }
        }
        #endregion
    }

    /// <summary>
    /// A data asset that lives outside the scene.
    /// </summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T instance = (T)Activator.CreateInstance(typeof(T), true);
            instance.name = string.Empty;
            return instance;
        }
    }
}
