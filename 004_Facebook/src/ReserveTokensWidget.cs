/*
 * Shows how many punk and officer tokens are in reserve by reading the "game" and "officers"
 * queries from a GameState. During the "overburdenedRemoveOfficers" phase it also shows a removal
 * button. SetOfficerCount stores the officer index that RemoveOverburdenedOfficer later sends, so
 * it must run before that button is clicked.
 */
using System;
using System.Collections.Generic;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.UI;

public class ReserveTokensWidget : MonoBehaviour
{
    [SerializeField] private UnityEngine.UI.Text punkCountText;
    [SerializeField] private UnityEngine.UI.Text officerCountText;

    [SerializeField] private GameObject overburdenedLayout;
    [SerializeField] private GameObject[] overburdenedButtons;
    [SerializeField] private RectTransform officerStorageTransform;

    /// <summary>
    /// Set by SetOfficerCount. It keeps its earlier value, starting at 0, when no stored officer
    /// index is below the button count.
    /// </summary>
    private int oneOfficerIndex = 0;

    public RectTransform OfficerStorageTransform
    {
        get
        {
            return officerStorageTransform;
        }
    }

    public void Create(GameState state)
    {        
        SetPunkCount(state);
        SetOfficerCount(state);
    }

    public void SetPunkCount(GameState state)
    {
        Query gameQuery = (Query)state.state["game"];
        Row gameRow = gameQuery.First();
        // Counts arrive as Number, go through float and are truncated to int. For example,
        // maxPunks 5 and activePunks 3 show a reserve of 2.
        int maxPunkCount = (int)(float)gameRow.Get<Number>("maxPunks");
        int activePunkCount = (int)(float)gameRow.Get<Number>("activePunks");
        int reservePunkCount = maxPunkCount - activePunkCount;
        punkCountText.text = reservePunkCount.ToString();
    }

    public void SetOfficerCount(GameState state)
    {
        Query gameQuery = (Query)state.state["game"];
        Row gameRow = gameQuery.First();

        List<Row> officers = ((Query)state.state["officers"]).Get();
        List<int> officersInStorage = new List<int>();
        // Starts at the total and drops by one for each officer that is placed or assisting, so
        // the shown count equals officersInStorage.Count.
        int officerCount = officers.Count;
        foreach (Row officer in officers)
        {
            int officerIndex = (int)(float)officer.Get<Number>("index");
            Row officerLocation = officer.Get<Row>("location");
            string assistanceLocation = UI.Instance.GameState.GetOfficerAssistanceLocation(state.state, officerIndex);
            // An officer counts as stored only when it has neither a location nor an assistance
            // location.
            if (officerLocation == null && string.IsNullOrEmpty(assistanceLocation))
            {
                officersInStorage.Add((int)(float)officer.Get<Number>("index"));
            }
            else
            {
                officerCount--;
            }
        }

        officerCountText.text = officerCount.ToString();

        string phase = (string)gameRow.Get<HardCore.Blackboard.Text>("phase");
        if (phase == "overburdenedRemoveOfficers")
        {
            overburdenedLayout.SetActive(true);
            // The last match wins. With stored indices 1 and 3 and four buttons, oneOfficerIndex
            // becomes 3.
            for(int i=0; i<overburdenedButtons.Length; i++)
            {
                if ( officersInStorage.Contains(i) ) oneOfficerIndex = i;
            }

            if (officersInStorage.Count > 0)
            {
                overburdenedLayout.SetActive(true);
                // Indices 0 to 3 are fixed, so the array needs at least four entries.
                overburdenedButtons[0].SetActive(true);
                overburdenedButtons[1].SetActive(false);
                overburdenedButtons[2].SetActive(false);
                overburdenedButtons[3].SetActive(false);
            }
            else
            {
                overburdenedLayout.SetActive(false);
            }
        }
        else
        {
            overburdenedLayout.SetActive(false);
        }

    }

    public void RemoveOverburdenedOfficer(int index)
    {
        // index is only bounds-checked, and the command carries oneOfficerIndex instead.
        if (index >= 0 && index < overburdenedButtons.Length)
        {                        
            UnityGameState unityGameState = UI.Instance.GameState;
            GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
            // "\\" is one backslash, so index 2 gives OVERBURDENED_REMOVE_OFFICER\2.
            string overburdenedCommand = "OVERBURDENED_REMOVE_OFFICER\\" + (oneOfficerIndex);
            // The command is set only when PleaseMayI returns true.
            if (gameplayScreen.PleaseMayI(overburdenedCommand))
            {                
                unityGameState.SetCommand(overburdenedCommand);
            }
        }
    }

    public void HideOverburdenedButtons()
    {
        overburdenedLayout.SetActive(false);
    }
}
