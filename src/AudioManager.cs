/*
 * Keeps one persistent instance that plays the sound effects by name. Each Sound gets its own
 * AudioSource on this object when first used. Nothing plays while the "sound" setting of
 * GameManager is off.
 */
using System.Linq;
using Quizzes.Scripts.Monos;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public Sound[] sounds = { };

    public static AudioManager Instance { get; private set; }

    void Awake()
    {
        if (Instance != null)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void PlaySound(string soundName)
    {
        if (!GameManager.Instance.GetSetting("sound"))
            return;

        var sound = FindSound(soundName);
        if (sound == null)
        {
            Debug.LogWarning("Sound not found: " + soundName);
            return;
        }

        sound.Play();
    }

    public void StopSound(string soundName)
    {
        FindSound(soundName)?.Stop();
    }

    private Sound FindSound(string soundName)
    {
        var sound = sounds.FirstOrDefault(s => s.Name == soundName);
        if (sound != null && sound.source == null)
            sound.source = gameObject.AddComponent<AudioSource>();
        return sound;
    }
}
