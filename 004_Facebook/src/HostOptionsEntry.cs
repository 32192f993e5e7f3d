/*
 * Fills one host-options row from a blackboard database: a player's police face and name, and a
 * dropdown of UserData names, preselecting the row whose team matches the slot's Control
 * userIndex. Afterwards ValueChanged reports each dropdown choice to HostOptions for that slot.
 */
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class HostOptionsEntry : MonoBehaviour
{

    public Image PoliceFace;
    public UnityEngine.UI.Text PoliceName;
    public Dropdown UserDropDown;
    public UnityEngine.UI.Text UserName;

    private HostOptions parent;
    private int team;

    // Use this for initialization
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }

    public void InitInfo(HostOptions ho, HardCore.Blackboard.Database db, string playerNumber, int userIndex)
    {
        // Cleared first, so any ValueChanged call made while the dropdown is rebuilt below sends
        // nothing to the parent.
        parent = null;
        var player = ((Query)db["players"]).Where("playerID", playerNumber).First();
        var name = string.Empty;
        if (player == null || player.Get<Row>("police") == null)
            name = "No Character";
        else
            name = player.Get<Row>("police").Get<HardCore.Blackboard.Text>("id");

        PoliceFace.sprite = UI.Instance.Assets.GetOtherPlayerSprite(name);
        PoliceName.text = name;

        UserDropDown.ClearOptions();
        var info = new List<Dropdown.OptionData>();

        var rows = ((Query)db["UserData"]).Get();
        int ii = 0;
        int val = 0;
        string found = ((Query)db["Control"]).Where("slot", "" + userIndex).First().Get<HardCore.Blackboard.Text>("userIndex");
        foreach (var row in rows)
        {
            Dropdown.OptionData o = new Dropdown.OptionData(row.Get<HardCore.Blackboard.Text>("name"));

            info.Add(o);
            // If no team matches, val stays 0 and the first entry is shown.
            if ((Value)found == (Value)row.Get<HardCore.Blackboard.Text>("team"))
                val = ii;
            ii++;
        }

        UserDropDown.AddOptions(info);
        UserDropDown.value = val;

        parent = ho;
        team = userIndex;
    }

    public void ValueChanged()
    {
        if (parent != null)
        {
            // The dropdown index is zero-based, so the third entry (index 2) is sent as 3.
            parent.SetNewValue(team, UserDropDown.value + 1);
        }
    }
}
