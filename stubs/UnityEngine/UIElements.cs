/*
 * Stands in for the Unity engine's UI Toolkit. A UIDocument builds its root element from a
 * VisualTreeAsset, which reads one of the project's UXML files; the USS files that UXML links
 * give the classes whose rules say display: none, and an element with such a class is not
 * displayed, nor is anything it holds. Elements keep their names, classes, enabled state, text,
 * inline right offset and data source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    /// <summary>
    /// Shows a visual tree asset; the tree is built on first use of rootVisualElement.
    /// </summary>
    public sealed class UIDocument : MonoBehaviour
    {
        [SerializeField] private VisualTreeAsset _visualTreeAsset;
        private VisualElement _rootVisualElement;

        public VisualTreeAsset visualTreeAsset
        {
            get => _visualTreeAsset;
            set => _visualTreeAsset = value;
        }

        public VisualElement rootVisualElement
        {
            get
            {
                if (_rootVisualElement == null)
                {
                    _rootVisualElement = new VisualElement { name = gameObject.name };
                    _visualTreeAsset.CloneTree(_rootVisualElement);
                }

                return _rootVisualElement;
            }
        }

        /// <summary>
        /// The classes that the document's style sheets hide.
        /// </summary>
        internal HashSet<string> HiddenClasses => _visualTreeAsset.hiddenClasses;
    }

    /// <summary>
    /// A UXML file, with the hidden classes of the style sheets it links.
    /// </summary>
    public sealed class VisualTreeAsset : Object
    {
        internal readonly HashSet<string> hiddenClasses = new HashSet<string>();
        private readonly XElement _root;

        public VisualTreeAsset(string uxmlPath)
        {
            name = Path.GetFileNameWithoutExtension(uxmlPath);
            _root = XDocument.Load(uxmlPath).Root;
            foreach (XElement style in _root.Elements().Where(e => e.Name.LocalName == "Style"))
            {
                string css = File.ReadAllText(Path.Combine(Path.GetDirectoryName(uxmlPath), (string)style.Attribute("src")));
                css = Regex.Replace(css, @"/\*.*?\*/", string.Empty, RegexOptions.Singleline);
                foreach (Match rule in Regex.Matches(css, @"([^{}]+)\{([^}]*)\}"))
                {
                    if (Regex.IsMatch(rule.Groups[2].Value, @"display\s*:\s*none"))
                    {
                        hiddenClasses.UnionWith(rule.Groups[1].Value.Split(',').Select(s => s.Trim().TrimStart('.')));
                    }
                }
            }
        }

        public void CloneTree(VisualElement target)
        {
            foreach (XElement element in _root.Elements().Where(e => e.Name.LocalName != "Style"))
            {
                target.Add(Create(element));
            }
        }

        private static VisualElement Create(XElement source)
        {
            VisualElement element = source.Name.LocalName switch
            {
                "Button" => new Button(),
                "Label" => new Label(),
                "SliderInt" => new SliderInt { lowValue = (int?)source.Attribute("low-value") ?? 0, highValue = (int?)source.Attribute("high-value") ?? 10 },
                "Image" => new Image(),
                _ => new VisualElement()
            };
            element.name = (string)source.Attribute("name");
            foreach (string className in ((string)source.Attribute("class") ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries))
            {
                element.AddToClassList(className);
            }

            if (element is TextElement textElement)
            {
                textElement.text = (string)source.Attribute("text") ?? string.Empty;
            }

            foreach (XElement child in source.Elements())
            {
                element.Add(Create(child));
            }

            return element;
        }
    }

    /// <summary>
    /// A node of the visual tree.
    /// </summary>
    public class VisualElement
    {
        private readonly List<VisualElement> _children = new List<VisualElement>();
        private readonly HashSet<string> _classes = new HashSet<string>();

        public string name { get; set; }
        public VisualElement parent { get; private set; }
        public IStyle style { get; } = new InlineStyle();
        public object dataSource { get; set; }
        public bool enabledSelf { get; private set; } = true;
        public bool enabledInHierarchy => enabledSelf && (parent == null || parent.enabledInHierarchy);

        #region Tree
        public void Add(VisualElement child)
        {
            child.parent = this;
            _children.Add(child);
        }

        public IEnumerable<VisualElement> Children() => _children;

        /// <summary>
        /// The first element of type T, this one or a descendant, matching the given name and
        /// class.
        /// </summary>
        public T Q<T>(string name = null, string className = null) where T : VisualElement => Query<T>(name, className).FirstOrDefault();

        /// <summary>
        /// Every matching element, this one and its descendants, in tree order.
        /// </summary>
        public List<T> Query<T>(string name = null, string className = null) where T : VisualElement
        {
            List<T> found = new List<T>();
            if (this is T match && (name == null || name == this.name) && (className == null || ClassListContains(className)))
            {
                found.Add(match);
            }

            foreach (VisualElement child in _children)
            {
                found.AddRange(child.Query<T>(name, className));
            }

            return found;
        }
        #endregion

        #region Classes and State
        public bool ClassListContains(string className) => _classes.Contains(className);

        public IEnumerable<string> GetClasses() => _classes;

        public void AddToClassList(string className) => _classes.Add(className);

        public void RemoveFromClassList(string className) => _classes.Remove(className);

        public void EnableInClassList(string className, bool enable)
        {
            if (enable)
            {
                AddToClassList(className);
            }
            else
            {
                RemoveFromClassList(className);
            }
        }

        public void SetEnabled(bool value) => enabledSelf = value;
        #endregion

        private sealed class InlineStyle : IStyle
        {
            public Length? right { get; set; }
        }
    }

    /// <summary>
    /// The inline style of an element; only what the game sets.
    /// </summary>
    public interface IStyle
    {
        Length? right { get; set; }
    }

    public struct Length
    {
        public float value;
        public bool percent;

        public static Length Percent(float value) => new Length { value = value, percent = true };

        public override string ToString() => value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + (percent ? "%" : "px");
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
    }

    public class Button : TextElement
    {
        public event Action clicked;

        /// <summary>
        /// What a pointer click on the button does.
        /// </summary>
        internal void Click() => clicked?.Invoke();
    }

    public class Image : VisualElement
    {
        public Sprite sprite { get; set; }
    }

    /// <summary>
    /// A whole-number slider between lowValue and highValue.
    /// </summary>
    public class SliderInt : VisualElement
    {
        private int _value;
        private EventCallback<ChangeEvent<int>> _valueChanged;

        public int lowValue { get; set; }
        public int highValue { get; set; }

        public int value
        {
            get => _value;
            set
            {
                int previous = _value;
                _value = Math.Clamp(value, lowValue, Math.Max(lowValue, highValue));
                if (previous != _value)
                {
                    _valueChanged?.Invoke(new ChangeEvent<int>(previous, _value));
                }
            }
        }

        public void RegisterValueChangedCallback(EventCallback<ChangeEvent<int>> callback) => _valueChanged += callback;
    }

    public delegate void EventCallback<in TEventType>(TEventType evt);

    public sealed class ChangeEvent<T>
    {
        internal ChangeEvent(T previousValue, T newValue)
        {
            this.previousValue = previousValue;
            this.newValue = newValue;
        }

        public T previousValue { get; }
        public T newValue { get; }
    }
}
