// Stand-in for the audio toolkit's AudioController: plays by audio id. No sound is made; it keeps
// what is playing. A sound has no clip here, so a one-shot sound is over as it starts; looping
// items and music play until stopped.
using System.Collections.Generic;
using UnityEngine;

public class AudioController : MonoBehaviour
{
    static AudioController instance;
    static readonly Dictionary<string, AudioItem> items = new Dictionary<string, AudioItem>();
    static readonly List<AudioObject> playing = new List<AudioObject>();
    static string[] musicPlaylist = new string[0];
    static AudioObject music;

    void Awake()
    {
        instance = this;
    }

    public static AudioController DoesInstanceExist()
    {
        return instance;
    }

    public static AudioItem GetAudioItem(string audioID)
    {
        AudioItem item;
        if (!items.TryGetValue(audioID, out item))
            items[audioID] = item = new AudioItem(audioID);
        return item;
    }

    public static AudioObject Play(string audioID)
    {
        return Play(audioID, 1f, 0f, 0f);
    }

    public static AudioObject Play(string audioID, float volume, float delay, float startTime)
    {
        var audio = new AudioObject(GetAudioItem(audioID), volume);
        if (audio.audioItem.Loop != AudioItem.LoopMode.DoNotLoop)
            playing.Add(audio);
        return audio;
    }

    public static bool IsPlaying(string audioID)
    {
        return playing.Exists(a => a.audioItem.Name == audioID);
    }

    public static AudioObject PlayMusic(string audioID)
    {
        StopMusic(0f);
        music = new AudioObject(GetAudioItem(audioID), 1f);
        playing.Add(music);
        return music;
    }

    public static void StopMusic(float fadeOut)
    {
        if (music != null)
            music.Stop(fadeOut);
        music = null;
    }

    public static void SetMusicPlaylist(string[] playlist)
    {
        musicPlaylist = playlist;
    }

    public static AudioObject PlayMusicPlaylist()
    {
        return musicPlaylist.Length > 0 ? PlayMusic(musicPlaylist[0]) : null;
    }

    internal static void Stopped(AudioObject audio)
    {
        playing.Remove(audio);
    }
}
