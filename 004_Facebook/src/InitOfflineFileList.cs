/*
 * Rebuilds the list of offline saved games each time the object is enabled. Init destroys any
 * earlier buttons, reads the saved-file entries from PlayerPrefsFileSystem, and puts one
 * OfflineGameButton per entry under ListRoot. Each button gets the entry's position so it can
 * later load or delete that file. After a delete, the button calls Init again.
 */
using UnityEngine;
using Parse;
using System.Collections.Generic;
using HardCore;
using UnityEngine.UI;

public class InitOfflineFileList : MonoBehaviour 
{

    public GameObject ButtonPrefab;
    public GameObject ListRoot;
    public FlowMan FlowMan;

    List<GameObject> myButtons;

    void Start () 
    {

	}


    void OnEnable()
    {
        Init();
    }

    public void Init()
    {

        if (myButtons != null)
        {
            foreach (GameObject go in myButtons)
            {
                GameObject.Destroy(go);
            }
        }
        myButtons = new List<GameObject>();

        List<string> info = PlayerPrefsFileSystem.GetSavedFiles();
        for (int i = 0; i < info.Count; i++)
        {

            // An entry "Game A\Round 3" gives the title "Game A" and the description "Round 3".
            // Titles containing '~' are skipped, but i still advances, so each button's index
            // still matches its file's position.
            string[] parts = info[i].Split(new char[] { '\\' });
            string title = "";
            string desc = "";

            title = parts[0];
            

            if (title.Contains("~"))
                continue;
            

            GameObject go = GameObject.Instantiate(ButtonPrefab);
            go.transform.SetParent(ListRoot.transform, false);

            OfflineGameButton script = go.GetComponent<OfflineGameButton>();
            if (parts.Length > 1)
            {
                desc = parts[1];
            }

            script.Init(this, i, title, desc);

            myButtons.Add(go);
        }
    }


    void Update () 
    {
	}




}
