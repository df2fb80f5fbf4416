using System;
using UnityEngine;

/// <summary>
/// Plays the game's music and each scene's sounds. A channel is the clips of the scene at that
/// build index. One AudioManager lives across scene loads, so the music keeps playing.
/// </summary>
public class AudioManager : MonoBehaviour
{
    public enum AudioChannel
    {
        Music = 1,
        Remix = 4
    }

    [Serializable]
    public class Channel
    {
        public AudioClip[] clips;
    }

    public AudioClip music;
    public Channel[] channels;

    public AudioSource musicSource;
    public AudioSource effectsSource;
    /// <summary>Sounds that play over the others; stopping the effects leaves them playing.</summary>
    public AudioSource overlaySource;

    private static AudioManager instance;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Starts the music in a loop, unless it is already playing.
    /// </summary>
    public static void PlayMusic()
    {
        AudioSource source = instance.musicSource;
        if (source.isPlaying && source.clip == instance.music)
            return;

        source.clip = instance.music;
        source.loop = true;
        source.Play();
    }

    public static void PlayAudio(AudioChannel channel, int index, bool stopPlaying = false, bool playOver = false)
    {
        PlayAudio((int)channel, index, stopPlaying, playOver);
    }

    /// <summary>
    /// Plays clip index of the channel. stopPlaying cuts off the sounds that play first; playOver
    /// plays it over them, where a later stop doesn't cut it off.
    /// </summary>
    public static void PlayAudio(int channel, int index, bool stopPlaying = false, bool playOver = false)
    {
        if (stopPlaying)
            instance.effectsSource.Stop();

        AudioClip clip = instance.channels[channel].clips[index];
        (playOver ? instance.overlaySource : instance.effectsSource).PlayOneShot(clip);
    }
}
