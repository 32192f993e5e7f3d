/*
 * Polls FlowMan every frame for the current license plate. The display is hidden while the plate
 * is null and otherwise shows it in upper case.
 */
using UnityEngine;
using UnityEngine.UI;
using Parse;
using System;
using HardCore;

public class InviteCodeDisplay : MonoBehaviour 
{
    public Text displayText;
    public GameObject displayObject;
    
    string licensePlate;

	
	void Update () 
    {
        licensePlate = UI.Instance.FlowMan.GetLicensePlate();
        if (licensePlate == null)
        {
            displayObject.SetActive(false);
        }
        else
        {
            displayObject.SetActive(true);
            displayText.text = licensePlate.ToUpper();
        }
	}
	
}
