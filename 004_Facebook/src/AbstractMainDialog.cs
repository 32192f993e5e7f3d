/*
 * Base class for the main gameplay dialog, shared by concrete subclasses that build the layout and
 * process game events. Button handlers turn player actions into command strings; each command goes
 * to gameState.SetCommand only when gameScreen.PleaseMayI accepts it, and is dropped otherwise. It
 * also sets whether the action buttons respond according to the turn and online mode, creates
 * player and support-vehicle widgets from prefabs, and plays inspector-assigned audio ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using HardCore.Blackboard;


public abstract class AbstractMainDialog : MonoBehaviour
{
    /// <summary>
    /// The buttons are switched as one group: EnableActionButtons and DisableActionButtons give
    /// every entry the same interactable value.
    /// </summary>
    [SerializeField]
    protected Button[] actionButtons;

    [Header( "Prefabs" )]
    [SerializeField]
    private GameObject committedPlayerPrefab;
    [SerializeField]
    private GameObject supportVehiclePrefab;


    /// <summary>
    /// Shows the popup and locks the buttons only if the popup is allowed and either it is the
    /// local team's turn or MyTeam equals -1. With myTeam 2 and currentTeam 2 the popup appears;
    /// with myTeam 1 and currentTeam 2 nothing changes.
    /// </summary>
    protected void PostCreate()
    {
        int myTeam = UI.Instance.GameplayScreen.MyTeam;
        int currentTeam = UI.Instance.GameplayScreen.CurrentPlayerTeam;

        // Three team popup
        if ( UI.Instance.GameplayScreen.CanShowThreeModePopup )
        {
            if ( myTeam == currentTeam || myTeam == -1 )
            {
                UI.Instance.GameplayScreen.ShowThreeModePopup();
                DisableActionButtons();
            }
        }
    }

    #region Virtual/Abstract functions

    public abstract void AddPoliceCard( PlayerPoliceCard card );

    public abstract void RemovePoliceCard( PlayerPoliceCard card );

    public abstract void ActivateDropTarget();

    public abstract void DeactivateDropTarget();

    #endregion

    /// <summary>
    /// The four donut and SWAT handlers each send one fixed command string, and only when
    /// PleaseMayI returns true.
    /// </summary>
    public void AddDonut()
    {
        string cmd = "COMMIT_DONUT";
        if ( gameScreen.PleaseMayI( cmd ) )
        {
            gameState.SetCommand( cmd );
        }
    }

    public void RemoveDonut()
    {
        string cmd = "UNCOMMIT_DONUT";
        if ( gameScreen.PleaseMayI( cmd ) )
        {
            gameState.SetCommand( cmd );
        }
    }

    public void AddSwat()
    {
        string cmd = "COMMIT_SWAT_TEAM";
        if ( gameScreen.PleaseMayI( cmd ) )
        {
            gameState.SetCommand( cmd );
        }
    }

    public void RemoveSwat()
    {
        string cmd = "UNCOMMIT_SWAT_TEAM";
        if ( gameScreen.PleaseMayI( cmd ) )
        {
            gameState.SetCommand( cmd );
        }
    }

    /// <summary>
    /// Living officers are tried in the order Get returns them. The first one whose commit command
    /// is permitted is sent, and the loop stops, so each call commits at most one officer. If no
    /// officer is alive or none is permitted, no command is sent.
    /// </summary>
    public void AddOfficer()
    {
        Database db = gameState.CurrentState.state;
        var officerRows = db[ "officers" ].Where( "status", "alive" ).Get();

        foreach ( Row officer in officerRows )
        {
            // The index is cast from Number to float to int, which drops any fraction. Index 3
            // gives the command COMMIT_OFFICER_TO_BUST\3 with a single backslash separator.
            int officerIndex = (int)((float)officer.Get<Number>( "index" ));
            string cmd = "COMMIT_OFFICER_TO_BUST\\" + officerIndex;

            if ( gameScreen.PleaseMayI( cmd ) )
            {
                gameState.SetCommand( cmd );
                break;
            }
        }
    }

    /// <summary>
    /// Mirrors AddOfficer: only the first living officer whose uncommit command is permitted is
    /// sent.
    /// </summary>
    public void RemoveOfficer()
    {
        Database db = gameState.CurrentState.state;
        var officerRows = db[ "officers" ].Where( "status", "alive" ).Get();

        foreach ( Row officer in officerRows )
        {
            int officerIndex = (int)((float)officer.Get<Number>( "index" ));
            string cmd = "UNCOMMIT_OFFICER_TO_BUST\\" + officerIndex;

            if ( gameScreen.PleaseMayI( cmd ) )
            {
                gameState.SetCommand( cmd );
                break;
            }
        }
    }

    /// <summary>
    /// Enables the action buttons. For online games, only enable the buttons
    /// if it's your team's turn to play, disable them otherwise.
    /// </summary>
    public void EnableActionButtons()
    {
        int myTeam = UI.Instance.GameplayScreen.MyTeam;
        int currentTeam = UI.Instance.GameplayScreen.CurrentPlayerTeam;

        bool isOnlineGame = UI.Instance.FlowMan.OnlineMode;

        // Offline games always enable the buttons.
        bool activate = true;

        if ( isOnlineGame )
        {
            // With myTeam 1 and currentTeam 0 in an online game, every action button becomes
            // non-interactable.
            activate = currentTeam == myTeam;
        }

        foreach ( Button b in actionButtons )
        {
            b.interactable = activate;
        }
    }

    /// <summary>
    /// Disables the action buttons. This is only used when the game is
    /// first created and only one person is in attendance, so we can't
    /// actually do anything. They need to wait for someone else to show
    /// up.
    /// </summary>
    private void DisableActionButtons()
    {
        foreach ( Button b in actionButtons )
        {
            b.interactable = false;
        }
    }

    /// <summary>
    /// The widget is instantiated with no parent, so the caller must place it using the returned
    /// RectTransform.
    /// </summary>
    protected RectTransform AddPlayer( Row player, string type, int count, bool currentPlayer )
    {
        var instance = Instantiate<GameObject>( committedPlayerPrefab );
        var playerWidget = instance.GetComponent<MainDialogPlayerWidget>();
        playerWidget.SetInfo( player, type, count, currentPlayer );

        return instance.GetComponent<RectTransform>();
    }

    protected RectTransform AddSupportVehicle( string type )
    {
        var instance = Instantiate<GameObject>( supportVehiclePrefab );

        return instance.GetComponent<RectTransform>();
    }

    /// <summary>
    /// Joins tokens with single backslashes, for example {"COMMIT_DONUT","2"} gives COMMIT_DONUT\2.
    /// One token is returned unchanged, and an empty array gives an empty string.
    /// </summary>
    protected string FullToken( string[] tokens )
    {
        string token = string.Empty;
        for ( int i = 0; i < tokens.Length; ++i )
        {
            token += tokens[ i ];
            if ( i < tokens.Length - 1 )
            {
                token += "\\";
            }
        }

        return token;
    }

    /// <summary>
    /// Null or empty ids are skipped, so any audio field left at its String.Empty default plays
    /// nothing.
    /// </summary>
    protected void PlayAudio(string audioId)
    {
        if ( !String.IsNullOrEmpty( audioId ) )
        {
            AudioController.Play( audioId );
        }
    }


    [Header( "Audio IDs" )]
    [SerializeField]
    protected string commitCardId = String.Empty;
    [SerializeField]
    protected string uncommitCardId = String.Empty;
    [SerializeField]
    protected string commitDonutId = String.Empty;
    [SerializeField]
    protected string uncommitDonutId = String.Empty;

    public abstract void Create( GaldaTec.RulesEngine.GameState state );
    public abstract void ProcessEvent( string[] tokens, GaldaTec.RulesEngine.GameState endState );
    public abstract void ProcessNextEventInQueue();


    protected List<PlayerPoliceCard> committedPoliceCards;
    protected List<MainDialogDonutCard> committedDonutCards;

    protected UnityGameState gameState;
    protected GameplayScreen gameScreen;
    /// <summary>
    /// Holds event token arrays in the same string[] form that ProcessEvent takes.
    /// </summary>
    protected Queue<string[]> eventQueue;
}
