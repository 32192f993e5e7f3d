/*
 * Switches between menu screens so that only one is active, and shows the game board only while
 * the gameplay screen is current. Awake lists the screens and opens StartScreen. OnApplicationQuit
 * sets a flag that stops SetScreen from changing the board afterwards.
 */
using UnityEngine;
using System.Collections.Generic;

public class FEScreenMan : MonoBehaviour
{	
	public GameObject Screen_MainMenu;	
	public GameObject Screen_Instructions;	
	public GameObject Screen_Credits;	
	public GameObject Screen_SignIn;
	public GameObject Screen_EmailSignIn;
	public GameObject Screen_ChooseOnlineGame;	
	public GameObject Screen_CreateGame;
	public GameObject Screen_ChoosePNPGame;
	public GameObject Screen_Invitation;
	public GameObject Screen_Gameplay;
	public GameObject Screen_Splash;
	
	public GameObject StartScreen;
	public GameObject GameBoard;
	
	// storage for iterating screens
	List< GameObject > screens;

	// app quitting flag
	private bool quitting;

	void Awake()
	{		
		screens = new List<GameObject>();

		screens.Add(Screen_MainMenu);
		screens.Add(Screen_Instructions);
		screens.Add(Screen_Credits);
		screens.Add(Screen_SignIn);
		screens.Add(Screen_EmailSignIn);
		screens.Add(Screen_ChooseOnlineGame);
		screens.Add(Screen_CreateGame);
		screens.Add(Screen_ChoosePNPGame);
		screens.Add(Screen_Invitation);
		screens.Add(Screen_Gameplay);
		screens.Add(Screen_Splash);

		// If StartScreen is not one of the listed screens, every screen starts hidden and the
		// board is hidden too.
		SetScreen( StartScreen );
	}


	void OnApplicationQuit() {
		quitting = true;
	}

	public void SetScreen( GameObject screen ) {
		foreach (GameObject s in screens)
			s.SetActive(screen == s);
		
		if ( !quitting ) {
			// hide game board (or unhide it)
			GameBoard.SetActive( screen == Screen_Gameplay );
		}
	}
	
	public bool IsInGameMode() {
		return Screen_Gameplay.activeInHierarchy;
	}
}
