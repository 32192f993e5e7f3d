/*
 * Empty component whose attribute makes Unity add and keep an AudioSource on its GameObject.
 */
using UnityEngine;

[ RequireComponent( typeof( AudioSource ) ) ]
public class AmbientAudio : MonoBehaviour {
}
