/*
 * Stands in for the Unity engine's animation, audio, particles, rendering assets and events. There
 * is no renderer, mixer or animation graph: an Animator keeps its parameters, with a trigger held
 * for the length of a stand-in clip; an AudioSource advances its playing time with the frame loop
 * and stops at the clip's end; a ParticleSystem plays for its duration. Materials and sprites are
 * named placeholders.
 */
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    /// <summary>
    /// Keeps animation parameters; a set trigger stays pending for TriggerTime, as if its clip
    /// were playing.
    /// </summary>
    public sealed class Animator : Behaviour, ITickable
    {
        private const float TriggerTime = 0.5f;
        private static readonly Dictionary<int, string> _parameterNames = new Dictionary<int, string>();

        private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        private readonly Dictionary<int, float> _triggers = new Dictionary<int, float>();

        public bool applyRootMotion { get; set; }

        public static int StringToHash(string name)
        {
            int hash = 17;
            foreach (char c in name)
            {
                hash = hash * 31 + c;
            }

            _parameterNames[hash] = name;
            return hash;
        }

        public void SetTrigger(int id) => _triggers[id] = TriggerTime;

        public void SetBool(int id, bool value) => _bools[id] = value;

        /// <summary>
        /// The bools that are set and the triggers still pending, or "idle".
        /// </summary>
        internal string State
        {
            get
            {
                List<string> state = new List<string>();
                foreach (KeyValuePair<int, bool> parameter in _bools)
                {
                    if (parameter.Value)
                    {
                        state.Add(_parameterNames[parameter.Key]);
                    }
                }

                foreach (int trigger in _triggers.Keys)
                {
                    state.Add(_parameterNames[trigger]);
                }

                return state.Count == 0 ? "idle" : string.Join("+", state);
            }
        }

        void ITickable.Tick(float deltaTime)
        {
            foreach (int trigger in new List<int>(_triggers.Keys))
            {
                _triggers[trigger] -= deltaTime;
                if (_triggers[trigger] <= 0)
                {
                    _triggers.Remove(trigger);
                }
            }
        }
    }

    /// <summary>
    /// A sound asset; a blank placeholder has only a name and a length.
    /// </summary>
    public sealed class AudioClip : AudioResource
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = (float)lengthSamples / frequency };
        }
    }

    /// <summary>
    /// Plays one clip at a volume, plus overlapping one-shots.
    /// </summary>
    public sealed class AudioSource : Behaviour, ITickable
    {
        [SerializeField] private AudioResource _resource;
        [SerializeField] private float _volume = 1;
        [SerializeField] private bool _loop;

        private readonly List<(AudioClip Clip, float Left)> _oneShots = new List<(AudioClip, float)>();

        public AudioResource resource
        {
            get => _resource;
            set => _resource = value;
        }

        public AudioClip clip
        {
            get => _resource as AudioClip;
            set => _resource = value;
        }

        public float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        public bool loop
        {
            get => _loop;
            set => _loop = value;
        }

        public float time { get; set; }
        public bool isPlaying { get; private set; }

        /// <summary>
        /// Names of the one-shot clips still sounding.
        /// </summary>
        internal IEnumerable<string> OneShots
        {
            get
            {
                foreach ((AudioClip clip, float _) in _oneShots)
                {
                    yield return clip.name;
                }
            }
        }

        public void Play()
        {
            time = 0;
            isPlaying = clip != null;
        }

        public void Stop()
        {
            time = 0;
            isPlaying = false;
        }

        public void PlayOneShot(AudioClip clip) => _oneShots.Add((clip, clip.length));

        void ITickable.Tick(float deltaTime)
        {
            _oneShots.RemoveAll(shot => shot.Left <= deltaTime);
            for (int i = 0; i < _oneShots.Count; i++)
            {
                _oneShots[i] = (_oneShots[i].Clip, _oneShots[i].Left - deltaTime);
            }

            if (!isPlaying)
            {
                return;
            }

            time += deltaTime;
            if (time >= clip.length)
            {
                if (_loop)
                {
                    time -= clip.length;
                }
                else
                {
                    Stop();
                }
            }
        }
    }

    /// <summary>
    /// An effect that counts as playing for its duration after Play.
    /// </summary>
    public sealed class ParticleSystem : Component, ITickable
    {
        [SerializeField] private float _duration = 1;
        private float _left;

        public bool isPlaying => _left > 0;

        public void Play() => _left = _duration;

        void ITickable.Tick(float deltaTime) => _left -= deltaTime;
    }

    public class Renderer : Component
    {
        [SerializeField] private Material _material;

        public Material material
        {
            get => _material;
            set => _material = value;
        }
    }

    public sealed class SkinnedMeshRenderer : Renderer
    {
    }

    /// <summary>
    /// A placeholder material, known by its name.
    /// </summary>
    public sealed class Material : Object
    {
    }

    /// <summary>
    /// A placeholder sprite, known by its name.
    /// </summary>
    public sealed class Sprite : Object
    {
    }
}

namespace UnityEngine.Audio
{
    /// <summary>
    /// Anything an AudioSource can play.
    /// </summary>
    public abstract class AudioResource : Object
    {
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    /// <summary>
    /// A list of listeners, as the inspector wires them.
    /// </summary>
    public class UnityEvent
    {
        private readonly List<UnityAction> _listeners = new List<UnityAction>();

        public void AddListener(UnityAction call) => _listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction listener in _listeners.ToArray())
            {
                listener();
            }
        }
    }
}
