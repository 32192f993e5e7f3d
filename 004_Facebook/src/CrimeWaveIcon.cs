/*
 * Makes a pulsing crime-wave icon that, when clicked, asks the gameplay screen to approve a
 * hood-choice command and then passes it to the game state.
 */
using UnityEngine;

public class CrimeWaveIcon : MonoBehaviour
{
	public Sprite crimeWaveHead;
	public Sprite crimeWaveTail;

	int hood;

	public void Create()
	{
		SingleIcon icon = gameObject.GetComponent<SingleIcon>();
		icon.SetIconSprite( crimeWaveHead, crimeWaveTail );
		icon.SetClickFunction( Choose );
		icon.SetPulsing( true );
	}

	public void SetHood( int hood )
	{
		this.hood = hood;
	}

	public void Choose()
	{
		// Hood 3 gives CRIME_WAVE_CHOOSE_HOOD\3; it is 0 unless SetHood ran first.
		string command = "CRIME_WAVE_CHOOSE_HOOD\\" + hood;

		GameplayScreen screen = UI.Instance.GameplayScreen;
		UnityGameState state = UI.Instance.GameState;

		if( screen.PleaseMayI( command ) )
		{
			state.SetCommand( command );
		}
	}
}
