/*
 * Represents one offline save in the list built by InitOfflineFileList, keyed by that file's
 * position. Loading reads the save's four stored strings and hands them to FlowMan. Deleting asks
 * FlowMan for a confirmation dialog; on confirmation the file is removed and the parent rebuilds
 * its buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;
using HardCore;

public class OfflineGameButton : MonoBehaviour 
{
    //
	// MEMBERS
	//

	public Text Title;
    public Text Status;

    InitOfflineFileList parent;
    int fileIndex;
	
	void Start () 
    {
	}

	void Update () 
    {
	}

    public void Init(InitOfflineFileList parent, int index, string title, string desc)
    {
        fileIndex = index;

        Title.text = title;

        Status.text = desc;

        this.parent = parent;
    }

    public void DeleteConfirmed()
    {
        PlayerPrefsFileSystem.DeleteFile(fileIndex);
        parent.Init();
    }

    public void DeleteClicked()
    {
        parent.FlowMan.DeleteDialog(this);
    }


    public void LoadClicked()
    {
        string data = PlayerPrefsFileSystem.LoadFile(fileIndex);
        string additional = PlayerPrefsFileSystem.LoadAdditionalFile(fileIndex);
        string additional2 = PlayerPrefsFileSystem.LoadAdditional2File(fileIndex);
        string additional3 = PlayerPrefsFileSystem.LoadAdditional3File(fileIndex);

        parent.FlowMan.LoadGame(fileIndex, data, additional, additional2, additional3);
    }

	
}
