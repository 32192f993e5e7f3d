/*
 * Shows the signed-in player's online games as buttons. Enabling the object starts a fetch through
 * ParseInterface.GetMyOnlineGames. Its callbacks only record the outcome in a pending flag, and
 * the next Update applies it: it either builds one OnlineGameButton per game or just hides the
 * refreshing indicator. Disabling the object destroys the buttons. OnlineGameButton calls back
 * here to force a refresh or to load a game.
 */
using UnityEngine;
using Parse;
using System.Collections.Generic;
using HardCore;
using Debug = UnityEngine.Debug;
using UnityEngine.UI;

public class MyGamesList : MonoBehaviour 
{
    public ParseInterface ParseInterface;
    public GameObject RefreshingObject;

    public GameObject GamePrefab;
    public GameObject ListRoot;
    public FlowMan FlowMan;

    List<GameObject> myButtons;




	// Use this for initialization
	void Start () 
    {
	    
	}

    List<ParseInterface.OnlineGameInfo> infos;
    /// <summary>
    /// This field holds at most one pending result. A second callback that arrives before the next
    /// Update overwrites the first.
    /// </summary>
    AsyncCallbacks cb = AsyncCallbacks.NONE;
    enum AsyncCallbacks
    {
        NONE,
        RECEIVED_GAMES_SUCCESS,
        RECEIVED_GAMES_FAIL,
    }
    void Update () 
    {
        switch (cb)
        {
            case AsyncCallbacks.RECEIVED_GAMES_SUCCESS:
                _cb_success();
                break;
            case AsyncCallbacks.RECEIVED_GAMES_FAIL:
                _cb_fail();
                break;
        }
        // Reset every frame so that a recorded result is handled only once.
        cb = AsyncCallbacks.NONE;
	}

    void OnEnable()
    {
        myButtons = new List<GameObject>();
        _RefreshMyGames();
    }

    void OnDisable()
    {
        _ClearButtons();
    }

    public void ForceRefresh()
    {
        _ClearButtons();
        _RefreshMyGames();
    }


    void _ClearButtons()
    {
        foreach (GameObject go in myButtons)
        {
            GameObject.Destroy(go);
        }
        myButtons.Clear();
    }



    void _RefreshMyGames()
    {
        RefreshingObject.SetActive(true);
        _ClearButtons();
        ParseInterface.GetMyOnlineGames(_ReceivedGameList, _ReceivedGameFailure);
    }

    /// <summary>
    /// Invoked from the Parse task continuation. It only stores the list and sets the flag, and
    /// _cb_success builds the buttons later in Update.
    /// </summary>
    void _ReceivedGameList(List<ParseInterface.OnlineGameInfo> gameInfos)
    {
        infos = gameInfos;
        cb = AsyncCallbacks.RECEIVED_GAMES_SUCCESS;
    }

    void _ReceivedGameFailure()
    {
        cb = AsyncCallbacks.RECEIVED_GAMES_FAIL;
    }

    void _cb_success()
    {
        Debug.Log("Received Game List");
        RefreshingObject.SetActive(false);

        // Space-separated plates written by OnlineGameButton.DeleteConfirmed. A game is skipped
        // when its plate appears anywhere in this string; for example, "ABC123 XYZ789 " hides
        // "ABC123".
        string filteredIDs = PlayerPrefs.GetString("FILTER_ONLINE_GAMES");

        for (int i = 0; i < infos.Count; i++)
        {
            if (filteredIDs != null && filteredIDs.Contains(infos[i].licensePlate))
                continue;

            GameObject go = GameObject.Instantiate(GamePrefab);
            go.transform.SetParent(ListRoot.transform, false);

            OnlineGameButton script = go.GetComponent<OnlineGameButton>();
            script.Init(this, infos[i]);

            myButtons.Add(go);
        }
    }

    void _cb_fail()
    {
        RefreshingObject.SetActive(false);
        Debug.Log("Failed to Receive Game List");
    }

    public void LoadOnlineGame(string licensePlate)
    {
        Debug.Log("Load Game" + licensePlate);
        FlowMan.ResumeOnlineGame(licensePlate);
    }

}
