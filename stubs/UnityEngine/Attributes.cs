/*
 * Stands in for the Unity engine's script attributes. SerializeField marks the fields Instantiate
 * copies and RequireComponent names the components AddComponent adds first; the others only
 * inform the editor, which is not part of this stand-in.
 */
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public sealed class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RangeAttribute : Attribute
    {
        public RangeAttribute(float min, float max)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CreateAssetMenuAttribute : Attribute
    {
        public string fileName { get; set; }
        public string menuName { get; set; }
    }

    /// <summary>
    /// Names a component that must sit on the same object.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        public RequireComponent(Type requiredComponent)
        {
            RequiredType = requiredComponent;
        }

        public Type RequiredType { get; }
    }
}

namespace Unity.Properties
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class CreatePropertyAttribute : Attribute
    {
    }
}
