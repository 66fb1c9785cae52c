/*
 * Plays battle music on one AudioSource and fades it between game phases. Preparation and battle
 * use the same clip at different volumes. While _continueToNextBattleMusicClip is set, each clip
 * fades out near its end, waits _clipDelay, then starts another random battle clip. Game over
 * fades the music out and plays the win or defeat clip. All volume changes run through the Fade
 * coroutine, and only one fade is tracked in _fadeCoroutine at a time.
 */
using System.Collections;
using UnityEngine;

namespace Brisatix.BRAREVIO.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class MusicAudioController : MonoBehaviour
    {
        /// <summary>
        /// The first instance to wake claims this field. If it is still empty, the Instance getter
        /// looks one up in the scene.
        /// </summary>
        private static MusicAudioController _instance;

        [Header("Audio Clips"), SerializeField] private AudioClip[] _battleMusicClips;
        [SerializeField] private AudioClip _winMusicClip;
        [SerializeField] private AudioClip _defeatMusicClip;

        [Header("Settings")]
        [SerializeField, Range(0, 10)] private float _fadeInDuration;
        [SerializeField] private AnimationCurve _fadeInCurve;

        [SerializeField, Range(0, 10)] private float _fadeOutDuration;
        [SerializeField] private AnimationCurve _fadeOutCurve;

        [SerializeField, Range(0, 60)] private float _clipDelay;

        [SerializeField, Range(0, 1)] private float _preparationPhaseVolume;
        [SerializeField, Range(0, 1)] private float _battlePhaseVolume;

        [SerializeField, Range(0, 10)] private float _volumeFadeDuration;

        private AudioSource _audioSource;

        /// <summary>
        /// This is the volume for the current phase. Fade-ins and volume fades aim for it.
        /// </summary>
        private float _currentMaxVolume;
        private bool _continueToNextBattleMusicClip;

        /// <summary>
        /// This stops Update from starting the end-of-clip fade-out again on every frame. PlayClip
        /// clears it for each new clip, and so does a volume fade that stops the fade-out.
        /// </summary>
        private bool _fadeOutStarted;
        private Coroutine _fadeCoroutine;

        public static MusicAudioController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = FindAnyObjectByType<MusicAudioController>();
                }

                return _instance;
            }
        }

        #region Init
        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }

            _audioSource = GetComponent<AudioSource>();
        }
        #endregion

        #region Update
        private void Update()
        {
            if (_fadeOutStarted) return;

            // Check for fade out
            if (_audioSource.isPlaying && _audioSource.time >= _audioSource.clip.length - _fadeOutDuration)
            {
                FadeOut();
            }
        }
        #endregion

        #region Game State Transitions
        public void TransitionToPreparation()
        {
            _currentMaxVolume = _preparationPhaseVolume;
            _continueToNextBattleMusicClip = true;

            // If music is already playing, only the volume changes, so moving from battle back to
            // preparation does not restart the track.
            if (_audioSource.isPlaying)
            {
                FadeToCurrentMaxVolume();
            }
            else
            {
                PlayClip(_battleMusicClips[UnityEngine.Random.Range(0, _battleMusicClips.Length)]);
            }
        }

        public void TransitionToBattle()
        {
            _currentMaxVolume = _battlePhaseVolume;
            FadeToCurrentMaxVolume();
        }

        public void TransitionToMenu()
        {
            _continueToNextBattleMusicClip = false;
            FadeOut();
        }

        public void TransitionToGameOver(bool playerWon)
        {
            _continueToNextBattleMusicClip = false;
            // The win or defeat clip fades in to the battle volume.
            _currentMaxVolume = _battlePhaseVolume;
            // A running fade would write the volume alongside the fade to silence.
            if (_fadeCoroutine != null)
                StopCoroutine(_fadeCoroutine);

            _fadeCoroutine = null;
            StartCoroutine(WaitForFadeOutToPlayClip(playerWon ? _winMusicClip : _defeatMusicClip));
        }

        private IEnumerator WaitForFadeOutToPlayClip(AudioClip clip)
        {
            // This is a fixed one-second fade to silence. It passes false so no battle clip
            // follows.
            yield return Fade(1, 0, false, _fadeOutCurve);
            PlayClip(clip);
        }
        #endregion

        #region Playback
        private void PlayClip(AudioClip audioClip)
        {
            _fadeOutStarted = false;
            // Stop and restart so the new clip plays from its start.
            _audioSource.Stop();
            _audioSource.clip = audioClip;
            _audioSource.Play();

            FadeIn();
        }
        #endregion

        #region Volume
        private void FadeOut()
        {
            if (!_audioSource.isPlaying) return;

            if (_fadeCoroutine != null)
                StopCoroutine(_fadeCoroutine);

            // The continue flag is read now, so a later phase change does not affect a fade-out
            // that is already running.
            _fadeCoroutine = StartCoroutine(Fade(_fadeOutDuration, 0, _continueToNextBattleMusicClip, _fadeOutCurve));
            _fadeOutStarted = true;
        }

        private void FadeIn()
        {
            if (!_audioSource.isPlaying) return;

            if (_fadeCoroutine != null)
                StopCoroutine(_fadeCoroutine);

            // The fade-in always starts from silence and rises to the current phase volume.
            _audioSource.volume = 0;
            _fadeCoroutine = StartCoroutine(Fade(_fadeInDuration, _currentMaxVolume, false, _fadeInCurve));
        }

        private void FadeToCurrentMaxVolume()
        {
            // The check returns early when the volume already matches, so no fade starts for
            // nothing.
            if (_audioSource.volume == _currentMaxVolume) return;

            if (!_audioSource.isPlaying)
            {
                // With nothing playing there is nothing to hear, so the volume is set straight
                // away.
                _audioSource.volume = _currentMaxVolume;
                return;
            }

            if (_fadeCoroutine != null)
                StopCoroutine(_fadeCoroutine);

            // A stopped fade-out no longer queues the next clip, so Update may start it again.
            _fadeOutStarted = false;
            _fadeCoroutine = StartCoroutine(Fade(_volumeFadeDuration, _currentMaxVolume, false));
        }

        private IEnumerator Fade(float fadeTime, float targetVolume, bool continueWithNextClip, AnimationCurve fadeCurve = null)
        {
            float startVolume = _audioSource.volume;

            float currentTime = 0;

            // Progress runs from 0 up to just under 1. The optional curve reshapes it before the
            // volume is blended from the start value to the target, which is set once time is up.
            while (currentTime < fadeTime)
            {
                float progress = (currentTime / fadeTime);

                if (fadeCurve == null)
                {
                    _audioSource.volume = Mathf.Lerp(startVolume, targetVolume, progress);
                }
                else
                {
                    _audioSource.volume = Mathf.Lerp(startVolume, targetVolume, fadeCurve.Evaluate(progress));
                }
                

                currentTime += Time.deltaTime;
                yield return null;
            }

            _audioSource.volume = targetVolume;

            if (continueWithNextClip)
            {
                yield return new WaitForSeconds(_clipDelay);
                // The handle is cleared before PlayClip, so the FadeIn it triggers does not try to
                // stop the coroutine that is still running.
                _fadeCoroutine = null;
                PlayClip(_battleMusicClips[UnityEngine.Random.Range(0, _battleMusicClips.Length)]);
            }
            else
            {
                _fadeCoroutine = null;
            }
        }
        #endregion
    }
}
