/*
 * Plays the interface click sound through a static call, so buttons need no reference to this
 * component.
 */
using UnityEngine;

namespace Brisatix.BRAREVIO.Audio
{
    [RequireComponent(typeof(AudioSource))]
    public class UIAudioTrigger : MonoBehaviour
    {
        private static UIAudioTrigger _instance;

        [SerializeField] private AudioClip _uiSound;

        private AudioSource _audioSource;

        #region Init
        private void Awake()
        {
            // Only the first instance to wake is used by the static call.
            if (_instance == null)
            {
                _instance = this;
            }

            _audioSource = GetComponent<AudioSource>();
        }
        #endregion

        public static void TriggerUIAudio()
        {
            _instance.Inst_TriggerUIAudio();
        }

        private void Inst_TriggerUIAudio()
        {
            // PlayOneShot lets quick clicks overlap instead of cutting each other off.
            _audioSource.PlayOneShot(_uiSound);
        }
    }
}
