/*
 * Inspector-configurable sound trigger: each shorter Play overload fills its missing arguments
 * from the serialized ID, volume and delay, and all of them end in one AudioController.Play call.
 */
using UnityEngine;

public class PlayAudioBehaviour : MonoBehaviour {

    [SerializeField]
    private string m_audioID = string.Empty;
    [Range(0, 1)] [SerializeField]
    private float m_volume = 1;
    [MinValue( 0 )] [SerializeField]
    private float m_delay;

    /// <summary>
    /// These properties can be changed at runtime, and later Play calls made without arguments use
    /// the new values.
    /// </summary>
    public string audioID { get { return m_audioID; } set { m_audioID = value; } }
    public float volume { get { return m_volume; } set { m_volume = value; } }
    public float delay { get { return m_delay; } set { m_delay = value; } }
    public void Play () { Play ( audioID , volume , delay ); }
    public void Play ( string audioID ) { Play ( audioID , volume , delay ); }
    public void Play ( string audioID , float volume ) { Play ( audioID , volume , delay ); }
    /// <summary>
    /// The fourth argument to AudioController.Play is fixed at 0 for every overload.
    /// </summary>
    public void Play ( string audioID , float volume , float delay ) {
        AudioController.Play ( audioID , volume , delay , 0 );
    }
}
