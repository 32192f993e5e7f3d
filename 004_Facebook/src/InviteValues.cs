using UnityEngine;
using UnityEngine.UI;

public class InviteValues : MonoBehaviour 
{
    public InputField invite;

    // Use this for initialization
    void Start () 
    {
	    
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}

    /// <summary>
    /// Returns the code as typed, with no case change or trimming.
    /// </summary>
    public string GetInviteCode()
    {
        return invite.text;
    }

}
