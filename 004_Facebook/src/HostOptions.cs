/*
 * Rebuilds one entry per element of the current state's "Control" query each time the window is
 * enabled, and keeps six pending per-team choices, reset to -1 on every enable. UpdateChanges
 * joins the changed slots into a single command and sends it only if at least one slot changed.
 */
using System.Collections.Generic;
using HardCore.Blackboard;
using UnityEngine;

public class HostOptions : MonoBehaviour
{
    public GameObject ContentRoot; // Parent for entries
    public GameObject HostOptionsEntryPrefab;
    private int[] newValues;
    private List<GameObject> entries; // Track entries for cleanup

    public void ShowWindow()
    {
        gameObject.SetActive(true);
    }

    public void HideWindow()
    {
        gameObject.SetActive(false);
    }

    public void UpdateChanges()
    {
        string command = "UPDATE_USER_CONTROL\\";
        bool anyChange = false;
        for (int i = 0; i < 6; i++)
        {
            if (newValues[i] != -1)
            {
                if (anyChange) command += "#";
                // Slots are 0-based and "#" separates pairs: slots 0 and 3 set to 2 and 5 give
                // "UPDATE_USER_CONTROL\0,2#3,5".
                command += string.Empty + i + "," + newValues[i];
                anyChange = true;
            }
        }
        if (anyChange)
        {
            UI.Instance.GameState.SetCommand(command);
        }

        HideWindow();
    }

    private void Start()
    {
    }

    private void Update()
    {
    }

    private void OnEnable()
    {
        int count =
            ((Query) UI.Instance.GameState.CurrentState.state["Control"])
            .Get().Count;
        if (entries == null) entries = new List<GameObject>();
        // Old entries are destroyed first so that repeated enabling does not stack duplicates
        // under ContentRoot.
        foreach (GameObject entry in entries)
        {
            GameObject.Destroy(entry);
        }

        entries.Clear();
        for (int i = 0; i < count; i++)
        {
            GameObject newEntry = GameObject.Instantiate(HostOptionsEntryPrefab);
            newEntry.transform.SetParent(ContentRoot.transform, false); // false keeps local scale/pos
            newEntry.GetComponent<HostOptionsEntry>().InitInfo(this,
                UI.Instance.GameState.CurrentState.state, "player" + (i + 1),
                i + 1);
            entries.Add(newEntry);
        }

        // newValues exists only after OnEnable, so SetNewValue and UpdateChanges depend on it
        // having run.
        newValues = new int[6];
        for (int i = 0; i < 6; i++)
        {
            newValues[i] = -1;
        }
    }

    public void SetNewValue(int team, int userIndex)
    {
        // Team is 1-based, so valid values are 1 to 6.
        newValues[team - 1] = userIndex;
    }
}
