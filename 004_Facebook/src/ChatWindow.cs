/*
 * Shows the chat log from the latest game-state snapshot and sends typed messages as CHAT
 * commands. Each frame RefreshChats reads the chat counter and the player-to-character map, and
 * only when either has changed does RebuildChats destroy every chat row and instantiate them all
 * again from the chat table. Rows for this player's team use a separate prefab, and the list is
 * then scrolled to the bottom.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

using UnityEngine.UI;

using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

public class ChatWindow : MonoBehaviour
{
    public GameObject YouChatEntryPrefab;
    public GameObject OtherChatEntryPrefab;
    public GameObject ListRoot;

    public UnityEngine.UI.InputField Input;

    private UnityGameState state;
    /// <summary>
    /// Starts at -1 so the first refresh always rebuilds, even when the counter reads 0.
    /// </summary>
    private int lastChatCount = -1;
    private Dictionary<string, string> policeNames = new Dictionary<string, string>();
    private List<GameObject> chats = new List<GameObject>();

    public void Send(string chat)
    {
        if (chat != null && chat.Length > 0)
        {
            Debug.Log("CHAT:" + chat);
            // A null or empty message sends no command.
            state.SetCommand("CHAT\\" + chat);
        }
    }

    public void ShowWindow()
    {
        gameObject.SetActive(true);
    }

    public void HideWindow()
    {
        gameObject.SetActive(false);
    }

    void OnEnable()
    {
        state = UI.Instance.GameState;

        RefreshChats(true);
    }

    void Update()
    {
        RefreshChats(false);
        // Keeps new-chat highlights cleared for as long as the window is open.
        state.SetChatHighlightsActive(false);
    }

    private Dictionary<string, string> GetPoliceNames(Database db)
    {
        Dictionary<string, string> policeNames = new Dictionary<string, string>();

        foreach (Row player in db["players"].Get())
        {
            Row policeRow = null;
            if (player != null)
                policeRow = player.Get<Row>("police");

            // A player without a police row is mapped to "No Character".
            string policeID = policeRow != null ? (string)policeRow.Get<Text>("id") : "No Character";
            policeNames[(string)player.Get<Text>("playerID")] = policeID;
        }
        return policeNames;
    }

    private void RefreshChats(bool snapDisplay)
    {
        Database stateDatabase = state.MostRecentState.state;
        Row chatCounterRow = stateDatabase["chatCounter"].First();
        // The counter is stored as a number and truncated to an int; a missing counter row counts
        // as 0 chats.
        int chatCount = chatCounterRow != null ? (int)(float)chatCounterRow.Get<Number>("count") : 0;

        Dictionary<string, string> newPoliceNames = GetPoliceNames(stateDatabase);

        // Rebuilds when a player was added or removed, or when any player's character differs from
        // the last map.
        bool needToRefreshNames = newPoliceNames.Count != policeNames.Count;
        if(!needToRefreshNames)
            foreach (KeyValuePair<string, string> entry in newPoliceNames)
                if (!policeNames.ContainsKey(entry.Key) || policeNames[entry.Key] != entry.Value)
                {
                    needToRefreshNames = true;
                    break;
                }

        if (chatCount != lastChatCount || needToRefreshNames)
        {
            lastChatCount = chatCount;
            policeNames = newPoliceNames;

            List<Row> chatData = stateDatabase["chat"].Get();
            RebuildChats(chatData, snapDisplay);            
        }
    }

    private void RebuildChats(List<Row> chatData, bool snapDisplay)
    {
        // Get rid of any chats that currently exist
        foreach(GameObject gameObject in chats)
        {
            Destroy(gameObject);
        }
        chats.Clear();

        // Create new chat objects
        foreach(Row data in chatData)
        {
            string player = (string)data.Get<Text>("player");
            int team = state.GameplayScreen.MyTeam;
            // A row is "yours" when its player value equals "player" plus your team number, e.g.
            // team 2 matches "player2".
            GameObject chatRow = (player == "player" + team) ? 
                Instantiate(YouChatEntryPrefab): 
                Instantiate(OtherChatEntryPrefab);
            // Passing false keeps the prefab's local layout instead of its world position.
            chatRow.transform.SetParent(ListRoot.transform,false);

            ChatEntry entry = chatRow.GetComponent<ChatEntry>();
            entry.SetText((string)data.Get<Text>("chat"));
            // Looks up the portrait by the chat's player ID, which must be a key from the players
            // table.
            entry.SetPlayer(policeNames[(string)data.Get<Text>("player")]);

            chats.Add(chatRow);
        }

        // Work out scroll to the bottom
        ScrollRect scrollRect = GetComponentInChildren<ScrollRect>();
        // On enable the view jumps to the bottom at once; later rebuilds scroll at frame end,
        // after the new rows are laid out.
        if (snapDisplay)
        {
            scrollRect.CalculateLayoutInputVertical();
            scrollRect.verticalNormalizedPosition = 0f;
            scrollRect.verticalScrollbar.value = 0;
        }
        else
            StartCoroutine(ScrollToEnd(scrollRect));
    }

    private IEnumerator ScrollToEnd(ScrollRect scrollRect)
    {
        yield return new WaitForEndOfFrame();

        scrollRect.CalculateLayoutInputVertical();
        scrollRect.verticalNormalizedPosition = 0f;
        scrollRect.verticalScrollbar.value = 0;
    }
}
