/*
 * Describes one sound effect that is edited in the inspector. Play copies the clip and its volume,
 * pitch and loop settings onto the assigned AudioSource and then starts it.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Quizzes.Scripts.Monos
{
    [System.Serializable]
    public class Sound
    {
        [SerializeField] private string name = string.Empty;
        [SerializeField] private AudioClip clip;
        [SerializeField] private SoundParameters parameters;

        /// <summary>
        /// This is hidden in the inspector. It must be assigned before Play or Stop is called,
        /// because both use it directly.
        /// </summary>
        [FormerlySerializedAs("Source")] [HideInInspector]
        public AudioSource source;

        public string Name => name;
        public AudioClip Clip => clip;
        public SoundParameters Parameters => parameters;

        public void Play()
        {
            source.clip = Clip;
            source.volume = Parameters.volume;
            source.pitch = Parameters.pitch;
            source.loop = Parameters.loop;
            source.Play();
        }

        public void Stop()
        {
            source.Stop();
        }
    }
}
