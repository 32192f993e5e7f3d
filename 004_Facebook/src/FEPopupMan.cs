/*
 * Keeps a set of popup objects of which at most one is shown at a time. Awake gathers the
 * inspector-assigned popups into a list and hides them all by passing null. SetScreen then shows
 * only the popup it is given. IsInDisconnectMode reports whether the disconnected popup is
 * currently showing.
 */
using UnityEngine;
using System.Collections.Generic;

public class FEPopupMan : MonoBehaviour
{
	/// <summary>
	/// The Screens we use
	/// </summary>

	public GameObject Popup_OnlineVersionVerification;
	public GameObject Popup_OnlineVersionUpdateNeeded;
	public GameObject Popup_OnlineVersionError;
	public GameObject Popup_SigningIn;
	public GameObject Popup_Connecting;
	public GameObject Popup_Loading;
	public GameObject Popup_Delete;
	public GameObject Popup_CreateAccount;	
	public GameObject Popup_CouldNotCreateInUse;	
	public GameObject Popup_CouldNotCreateBadEmail;	
	public GameObject Popup_LostPassword;
	public GameObject Popup_CreatingGame;	
	public GameObject Popup_CreateGameFail;	
	public GameObject Popup_AcceptingInvite;	
	public GameObject Popup_AcceptInviteFail;
	public GameObject Popup_AcceptInviteFull;
	public GameObject Popup_PhotonFail;
	public GameObject Popup_CreateAccountDetails;
	public GameObject Popup_Disconnected;
	
	// storage for iterating screens
	List< GameObject > screens;

	void Awake()
	{		
		screens = new List< GameObject >();

		screens.Add (Popup_OnlineVersionVerification);
		screens.Add (Popup_OnlineVersionUpdateNeeded);
		screens.Add (Popup_OnlineVersionError);
		screens.Add (Popup_SigningIn);
		screens.Add (Popup_Connecting);
		screens.Add (Popup_Delete);
		screens.Add (Popup_CreateAccount);
		screens.Add (Popup_CouldNotCreateInUse);
		screens.Add (Popup_CouldNotCreateBadEmail);
		screens.Add (Popup_LostPassword);
		screens.Add (Popup_CreatingGame);
		screens.Add (Popup_CreateGameFail);
		screens.Add (Popup_AcceptingInvite);
		screens.Add (Popup_AcceptInviteFail);
		screens.Add (Popup_AcceptInviteFull);
		screens.Add (Popup_PhotonFail);
		screens.Add (Popup_CreateAccountDetails);
		screens.Add (Popup_Disconnected);
		screens.Add (Popup_Loading);
		
		// Setup screen
		SetScreen (null);
	}

	/// <summary>
	/// Each popup's active state becomes whether it is the given object, so passing null or an
	/// object not in the list hides every popup.
	/// </summary>
	public void SetScreen( GameObject screen ) {
		foreach (GameObject s in screens) {
			s.SetActive(screen == s);
		}
	}
	
	/// <summary>
	/// activeInHierarchy is false while any parent is inactive, even if this popup itself is set
	/// active.
	/// </summary>
	public bool IsInDisconnectMode() {
		return Popup_Disconnected.activeInHierarchy;
	}


}
