/*
 * One button for an online game in MyGamesList. It shows the game's name and status, loads the
 * game by license plate when clicked, and hides the game locally after a confirmed delete.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;
using HardCore;
using Debug = UnityEngine.Debug;

public class OnlineGameButton : MonoBehaviour 
{
    //
	// MEMBERS
	//

	public Text title;
    public Text status;

    string licensePlate;

    MyGamesList list;
	
    public void Init(MyGamesList list, ParseInterface.OnlineGameInfo info)
    {
        this.list = list;

        title.text = info.name;

        status.text = "<size=40>" + info.data + "</size>";
        // When it is the player's turn and data splits into four dash-separated parts, the last
        // part is replaced by a yellow YOUR TURN. For example, "12-4-7-1" shows as "12-4-7- YOUR
        // TURN".
        if (info.myTurn)
        {
            string[] parts = info.data.Split(new char[] { '-' });
            if (parts.Length == 4)
                status.text = "<size=40>" + parts[0] + "-" + parts[1] + "-" + parts[2] + "- </size><color=yellow>YOUR TURN</color>";
        }




        licensePlate = info.licensePlate.ToUpper();
    }

    public void Clicked()
    {
        list.LoadOnlineGame(licensePlate);
    }

    public void DeleteClicked()
    {
        list.FlowMan.DeleteDialog(this);
    }

    public void DeleteConfirmed()
    {
        // The refresh result is applied in a later Update, so the filter written below is already
        // saved when the new list is filtered.
        list.ForceRefresh();

        string filteredNames = PlayerPrefs.GetString("FILTER_ONLINE_GAMES");
        if (filteredNames == null)
            filteredNames = string.Empty;

        filteredNames = filteredNames + licensePlate + " ";
        PlayerPrefs.SetString("FILTER_ONLINE_GAMES", filteredNames);
        PlayerPrefs.Save();

        Debug.Log("BALEETED!!!");
    }
}
