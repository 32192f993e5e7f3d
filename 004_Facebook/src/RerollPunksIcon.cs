/*
 * Lets the player choose which punks to reroll, with one toggle button per punk index.
 * AddPunkIndex reveals a button, OnButtonClick flips its choice and label, and PunksToReroll
 * reports the chosen punks.
 */
using System.Collections.Generic;
using UnityEngine;

public class RerollPunksIcon : MonoBehaviour
{
    [SerializeField]
    private GameObject[] buttons;

    private Dictionary<int, bool> punks = new Dictionary<int, bool>();

    public string PunksToReroll
    {
        get
        {
            string punksToReroll = string.Empty;
            foreach (int punk in punks.Keys)
            {
                if (punks[punk])
                {
                    // Appends 1-based numbers in the dictionary's enumeration order, so choosing
                    // indices 0 and 2 gives "13"; choosing none gives an empty string.
                    punksToReroll += (punk + 1);
                }
            }

            return punksToReroll;
        }
    }

    void Awake()
    {
        foreach (GameObject button in buttons)
        {
            button.SetActive(false);
        }
    }

    public void AddPunkIndex(int index)
    {
        // Indices beyond the button array are logged and ignored. An index that was already added
        // keeps its current choice.
        if (index >= buttons.Length)
        {
            Debug.LogWarning("Got punk index >=" + buttons.Length + ", " + index);
            return;
        }

        if (!punks.ContainsKey(index))
        {
            punks.Add(index, false);
            buttons[index].SetActive(true);
            buttons[index].GetComponentInChildren<UnityEngine.UI.Text>().text = "Reroll\nPunk " + (index + 1);
        }
    }

    public void OnButtonClick(int index)
    {
        // Clicks on a button whose index was never added are ignored.
        if(punks.ContainsKey(index))
        {
            punks[index] = !punks[index];
            if(punks[index])
            {
                buttons[index].GetComponentInChildren<UnityEngine.UI.Text>().text = "Don't Reroll\nPunk " + (index + 1);
            }
            else
            {
                buttons[index].GetComponentInChildren<UnityEngine.UI.Text>().text = "Reroll\nPunk " + (index + 1);
            }
        }
    }
}
