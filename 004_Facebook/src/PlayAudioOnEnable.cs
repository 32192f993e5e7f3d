/*
 * Starts audio each time the component is enabled, either as a sound or as music depending on
 * soundOrMusic. Sound mode can first stop the music, then plays the ID with the configured volume
 * and delay. Music mode does nothing when that ID is already playing unless forced, and otherwise
 * either loops it as a one-entry playlist or hands it to PlayMusic.
 */
using UnityEngine;

public class PlayAudioOnEnable : MonoBehaviour {    
    
    [SerializeField]
    private SoundOrMusic soundOrMusic;
    [SerializeField]
    private string m_audioID = string.Empty;
    [Header( "Audio" )]
    [Range( 0, 1 )] [SerializeField]
    private float m_volume = 1;
    /// <summary>
    /// m_stopMusic and m_stopMusicTime, although under this header, are read only by the Sound
    /// branch; m_loop and m_forceRestart are read only by the Music branch.
    /// </summary>
    [Header( "Music" )]
    [SerializeField]
    private bool m_loop = true;
    [SerializeField]
    private bool m_stopMusic;
    [MinValue( 0 )] [SerializeField]
    private float m_stopMusicTime = 0.2f;
    [SerializeField]
    private bool m_forceRestart;

    /// <summary>
    /// The delay and the volume are passed only in Sound mode; the music calls take just the ID.
    /// </summary>
    [MinValue( 0 )] [SerializeField]
    private float m_delay;

    public string audioID { get { return m_audioID; } set { m_audioID = value; } }
    public float volume { get { return m_volume; } set { m_volume = value; } }
    public float delay { get { return m_delay; } set { m_delay = value; } }

    public enum SoundOrMusic {
        Sound,
        Music
    }

    private void OnEnable() {
        switch (soundOrMusic) {
            case SoundOrMusic.Sound:
                if (m_stopMusic)
                    AudioController.StopMusic (m_stopMusicTime);
                AudioController.Play (audioID , volume, delay , 0);
                break;
            case SoundOrMusic.Music:
                // Without forced restart, re-enabling while the same ID still plays leaves it
                // running instead of starting it again.
                if (m_forceRestart || !AudioController.IsPlaying (audioID)) {
                    if (m_loop) {
                        // Looping is achieved by setting a playlist that holds only this ID and
                        // then playing that playlist.
                        AudioController.SetMusicPlaylist (new string[] { audioID });
                        AudioController.PlayMusicPlaylist ();
                    } else {
                        AudioController.PlayMusic (audioID);
                    }
                }
                break;
        }
    }
    
}
