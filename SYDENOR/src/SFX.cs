/*
 * Component that plays a clip on its AudioSource and, once playback ends, deactivates its own
 * GameObject from Update; Reset stops the sound and disarms that check.
 */
using UnityEngine;

namespace SYDENOR
{
    [RequireComponent(typeof(AudioSource))]
    public class SFX : MonoBehaviour
    {
        public AudioSource _audioSource;

        private bool _playFlag;

        public void Play()
        {
            _audioSource.Play();
            _playFlag = true;
        }

        public void Play(AudioClip clip)
        {
            _audioSource.clip = clip;
            Play();
        }

        public void Reset()
        {
            _audioSource.Stop();
            _playFlag = false;
        }

        void Update()
        {
            // Without the flag, an unplayed or stopped source would deactivate the object on the
            // next frame.
            if (_playFlag == false) return;

            if (_audioSource.isPlaying == false)
            {
                destroySFX();
            }
        }

        void destroySFX()
        {
            _playFlag = false;
            gameObject.SetActive(false);
        }
    }
}
