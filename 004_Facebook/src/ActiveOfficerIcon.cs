/*
 * Drives one officer's icon on the gameplay screen by setting normal or downed sprites on the
 * attached SingleIcon. Depending on which Prepare method ran, a click sends either a
 * dedicated-officer command or an overburdened-removal command carrying the stored officer index.
 * A command reaches the game state only when the gameplay screen approves it. The class also shows
 * or hides a row of per-officer removal buttons.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;

public class ActiveOfficerIcon : MonoBehaviour
{
	public Sprite Icon;
	public Sprite SelectableIcon;
	public Sprite OfficerDownIcon;
	public Sprite Tail;
	public Sprite SelectableTail;
	public Sprite OfficerDownTail;

	/// <summary>
	/// Parent of the removal buttons: hiding it hides every button at once, whatever each button's
	/// own active flag is.
	/// </summary>
	[SerializeField] private GameObject overburdenedLayout;
	[SerializeField] private GameObject[] overburdenedButtons;

	/// <summary>
	/// Appended to every command this icon sends; it defaults to 0 until a setter or Prepare method
	/// stores a value.
	/// </summary>
	int officerIndex;

	public void Create()
	{
		SingleIcon icon = gameObject.GetComponent<SingleIcon>();
		icon.SetIconSprite( Icon, SelectableIcon );
		icon.SetTailSprite( Tail, SelectableTail, "officer" );
	}

	public void SetIndexAndActivate( int officerIndex )
	{
		this.officerIndex = officerIndex;
	}

	public void PrepareOverburdened( int officerIndex )
	{
		this.officerIndex = officerIndex;

		SingleIcon icon = gameObject.GetComponent<SingleIcon>();
		icon.Selectable( true );
		// Each Prepare call replaces the click handler, so the last one run decides which command
		// a click sends.
		icon.SetClickFunction( RemoveOverburdenedOfficer );
	}

	public void PrepareDedicated( int officerIndex )
	{
		this.officerIndex = officerIndex;

		SingleIcon icon = gameObject.GetComponent<SingleIcon>();
		icon.Selectable( true );
		icon.SetClickFunction( ChooseDedicatedOfficer );
	}

	public void AddOverburdenedOfficers( List< int > indices )
	{
		overburdenedLayout.SetActive(true);

		for ( int i = 0; i < overburdenedButtons.Length; i++ )
		{
			// Button i is shown only if i is listed. For example, indices {0, 2} with three
			// buttons shows buttons 0 and 2, labelled "Officer 1" and "Officer 3".
			if ( indices.Contains( i ) )
			{
				overburdenedButtons[ i ].SetActive( true );
				overburdenedButtons[ i ].GetComponentInChildren< UnityEngine.UI.Text >().text = "Remove\nOfficer " + ( i + 1 );
			}
			else
			{
				overburdenedButtons[ i ].SetActive( false );
			}
		}
	}

	public void HideAllOverburdenedButtons()
	{
		overburdenedLayout.SetActive(false);
	}

	public void Deactivate()
	{
		// Only the buttons are hidden here; the layout keeps its active state.
		foreach ( GameObject overburdenedButton in overburdenedButtons )
		{
			overburdenedButton.SetActive( false );
		}
	}

	public void ChooseDedicatedOfficer()
	{
		UnityGameState state = UI.Instance.GameState;
		GameplayScreen screen = UI.Instance.GameplayScreen;

		// The backslash separates the command from its index; index 2 gives DEDICATED_OFFICER\2.
		string command = "DEDICATED_OFFICER\\" + officerIndex;
		// If the screen refuses the command, the click does nothing.
		if ( screen.PleaseMayI( command ) )
		{
			state.SetCommand( command );
		}
	}

	public void RemoveOverburdenedOfficer()
	{
		UnityGameState state = UI.Instance.GameState;
		GameplayScreen screen = UI.Instance.GameplayScreen;

		string command = "OVERBURDENED_REMOVE_OFFICER\\" + officerIndex;
		if ( screen.PleaseMayI( command ) )
		{
			state.SetCommand( command );
		}
	}

	public void SetOfficerDown()
	{
		SingleIcon icon = gameObject.GetComponent<SingleIcon>();
		// The downed look keeps the normal selectable sprites.
		icon.SetIconSprite( OfficerDownIcon, SelectableIcon );
		icon.SetTailSprite( OfficerDownTail, SelectableTail, "officer" );
	}

	public void SetIndex( int officerIndex )
	{
		this.officerIndex = officerIndex;
	}
}
