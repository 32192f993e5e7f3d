/*
 * Draws a corner button, shown only while Online_Precinct has no game, that cycles PhotonServer
 * through this object's PhotonServerAddress components.
 */
using UnityEngine;

[RequireComponent(typeof(Online_Precinct))]
[RequireComponent(typeof(PhotonServerAddress))]
public class Online_PhotonServerToggler : MonoBehaviour
{
	private Online_Precinct online_Precinct;

	private void Awake()
	{
		 online_Precinct = GetComponent<Online_Precinct>();

	}

	private void OnGUI()
	{
	    if (!online_Precinct.HasGame && GUI.Button(new Rect(Screen.width * .9f, Screen.height * .05f, Screen.width * .1f, Screen.height *.05f), online_Precinct.PhotonServer.Name.ToString()))
	    {
                        PhotonServerAddress[] addresses = GetComponents<PhotonServerAddress>();
                        int index = System.Array.IndexOf(addresses, online_Precinct.PhotonServer);
                        // An unknown current server gives IndexOf -1 and moves to the first entry,
                        // the last entry wraps to 0, and with no entries the server becomes null.
                        if (addresses.Length > 0) index = (index+1)%addresses.Length; else index = 0;
	        online_Precinct.PhotonServer = index < addresses.Length ? addresses[index] : null;
	    }
	}
}
