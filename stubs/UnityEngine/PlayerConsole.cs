/*
 * Stands in for the screen, mouse and keyboard of the Unity player. It reads typed commands,
 * turns them into input (pointer, left mouse button, Escape) or UI clicks and slides, and runs at
 * least one frame for each. "show" prints what a player would see: the displayed UI elements'
 * text, each rendered object with its screen point, materials, animation state and health bar,
 * and the sounds playing. At the end of every frame it prints the UI elements that have just
 * become displayed, so a panel shown for a single frame is seen too.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.InputSystem;
using UnityEngine.UIElements;

namespace UnityEngine
{
    /// <summary>
    /// Runs the frame loop on a player's typed commands.
    /// </summary>
    public sealed class PlayerConsole
    {
        public const string Help = "Commands: point X Y | press | release | escape | click NAME | slide NAME VALUE | wait SECONDS | show | quit";

        private const string PointerPath = "<Pointer>/position";
        private const string LeftButtonPath = "<Mouse>/leftButton";
        private const string EscapePath = "<Keyboard>/escape";

        private readonly TextWriter _output;
        private HashSet<VisualElement> _displayed = new HashSet<VisualElement>();

        public PlayerConsole(TextWriter output)
        {
            _output = output;
            Engine.EndOfFrame += ReportNewlyDisplayed;
        }

        /// <summary>
        /// Executes commands until quit, the end of input or Application.Quit.
        /// </summary>
        public void Run(TextReader input)
        {
            string line;
            while (!Engine.QuitRequested && (line = input.ReadLine()) != null && line.Trim() != "quit")
            {
                Execute(line);
            }
        }

        #region Commands
        /// <summary>
        /// Executes one command, then runs its frames.
        /// </summary>
        public void Execute(string line)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return;
            }

            int frames = 1;
            try
            {
                switch (words[0])
                {
                    case "point":
                        InputDevices.Set(PointerPath, new Vector2(Number(words[1]), Number(words[2])));
                        break;
                    case "press":
                    case "release":
                        InputDevices.Set(LeftButtonPath, words[0] == "press" ? 1f : 0f);
                        break;
                    case "escape":
                        InputDevices.Set(EscapePath, 1f);
                        InputDevices.Set(EscapePath, 0f);
                        break;
                    case "click":
                        Find<Button>(words[1])?.Click();
                        break;
                    case "slide":
                        SliderInt slider = Find<SliderInt>(words[1]);
                        if (slider != null)
                        {
                            slider.value = (int)Number(words[2]);
                        }

                        break;
                    case "wait":
                        frames = Math.Max(1, (int)Math.Ceiling(Number(words[1]) / Engine.FrameTime - 0.001));
                        break;
                    case "show":
                        Show();
                        break;
                    default:
                        _output.WriteLine(Help);
                        return;
                }
            }
            catch (Exception exception) when (exception is IndexOutOfRangeException || exception is FormatException)
            {
                _output.WriteLine(Help);
                return;
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
            }

            for (int i = 0; i < frames && !Engine.QuitRequested; i++)
            {
                Engine.Step();
            }
        }

        private static float Number(string word) => float.Parse(word, CultureInfo.InvariantCulture);

        /// <summary>
        /// The displayed, enabled element of that name, or null after saying there is none.
        /// </summary>
        private T Find<T>(string name) where T : VisualElement
        {
            T found = Engine.FindAll<UIDocument>().SelectMany(Displayed).OfType<T>().FirstOrDefault(e => e.name == name && e.enabledInHierarchy);
            if (found == null)
            {
                _output.WriteLine($"There is no displayed, enabled {typeof(T).Name} named {name}.");
            }

            return found;
        }
        #endregion

        #region Screen
        private void Show()
        {
            _output.WriteLine("UI:");
            foreach (UIDocument document in Engine.FindAll<UIDocument>().Where(d => d.transform.parent is null))
            {
                foreach (string description in Descriptions(document))
                {
                    _output.WriteLine($"  [{document.name}] {description}");
                }
            }

            _output.WriteLine("World:");
            Camera camera = Camera.main;
            foreach (Transform root in Engine.FindAll<Transform>().Where(t => t.parent is null).ToList())
            {
                List<Component> parts = Hierarchy(root).SelectMany(t => t.gameObject.components).ToList();
                string[] materials = parts.OfType<Renderer>().Select(r => r.material?.name).Distinct().ToArray();
                if (materials.Length == 0)
                {
                    continue;
                }

                Vector3 point = camera == null ? default : camera.WorldToScreenPoint(root.position);
                string line = $"  {root.name} at ({point.x:0}, {point.y:0}): {string.Join(", ", materials)}";
                foreach (Animator animator in parts.OfType<Animator>())
                {
                    line += $"; animation {animator.State}";
                }

                foreach (UIDocument document in parts.OfType<UIDocument>())
                {
                    line += string.Concat(Descriptions(document).Select(d => "; " + d));
                }

                _output.WriteLine(line);
            }

            _output.WriteLine("Audio:");
            foreach (AudioSource source in Engine.FindAll<AudioSource>())
            {
                if (source.isPlaying)
                {
                    _output.WriteLine(string.Format(CultureInfo.InvariantCulture, "  [{0}] {1} at volume {2:0.00}, {3:0.0} s", source.name, source.clip.name, source.volume, source.time));
                }

                foreach (string oneShot in source.OneShots)
                {
                    _output.WriteLine($"  [{source.name}] {oneShot}");
                }
            }
        }

        /// <summary>
        /// Prints, at the end of a frame, each described UI element that was not displayed at the
        /// end of the frame before.
        /// </summary>
        private void ReportNewlyDisplayed()
        {
            HashSet<VisualElement> displayed = new HashSet<VisualElement>();
            foreach (UIDocument document in Engine.FindAll<UIDocument>())
            {
                foreach (VisualElement element in Displayed(document))
                {
                    string description = Describe(element);
                    if (description != null && displayed.Add(element) && !_displayed.Contains(element))
                    {
                        _output.WriteLine($"[{Root(document.transform).name}] {description}");
                    }
                }
            }

            _displayed = displayed;
        }

        private static IEnumerable<VisualElement> Displayed(UIDocument document) => Displayed(document.rootVisualElement, document.HiddenClasses);

        private static IEnumerable<string> Descriptions(UIDocument document) => Displayed(document).Select(Describe).Where(d => d != null);

        /// <summary>
        /// The element and what it holds, leaving out any subtree with a hidden class.
        /// </summary>
        private static IEnumerable<VisualElement> Displayed(VisualElement element, HashSet<string> hiddenClasses)
        {
            if (element.GetClasses().Any(hiddenClasses.Contains))
            {
                return Enumerable.Empty<VisualElement>();
            }

            return element.Children().SelectMany(child => Displayed(child, hiddenClasses)).Prepend(element);
        }

        /// <summary>
        /// What a player reads on the element: its data source, value, text or sprite, and its
        /// right offset; null for an element that shows none of these.
        /// </summary>
        private static string Describe(VisualElement element)
        {
            string shown = element.dataSource?.ToString() ?? element switch
            {
                SliderInt slider => slider.value.ToString(CultureInfo.InvariantCulture),
                TextElement text when !string.IsNullOrEmpty(text.text) => text.text,
                Image image when image.sprite != null => image.sprite.name,
                _ => null
            };
            if (element.style.right is Length right)
            {
                shown = (shown == null ? string.Empty : shown + " ") + $"[right {right}]";
            }

            if (shown == null)
            {
                return null;
            }

            string disabled = element is Button && !element.enabledInHierarchy ? " (disabled)" : string.Empty;
            return $"{element.name ?? element.GetType().Name}: {shown}{disabled}";
        }

        private static Transform Root(Transform transform) => transform.parent is null ? transform : Root(transform.parent);

        private static IEnumerable<Transform> Hierarchy(Transform transform) =>
            transform.children.Where(c => c.gameObject.activeSelf).SelectMany(Hierarchy).Prepend(transform);
        #endregion
    }
}
