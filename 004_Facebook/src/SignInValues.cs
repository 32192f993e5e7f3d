/*
 * Returns the current text of the email, password and display-name input fields on request, with
 * no validation or caching.
 */
using UnityEngine;
using UnityEngine.UI;

public class SignInValues : MonoBehaviour 
{
    public InputField emailInput;
    public InputField passwordInput;
    public InputField displayName;

    // Use this for initialization
    void Start () 
    {
	    
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    public string GetEmail()
    {
        return emailInput.text;
    }

    public string GetPassword()
    {
        return passwordInput.text;
    }

    public string GetDisplayName()
    {
        return displayName.text;
    }

}
