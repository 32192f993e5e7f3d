/*
 * Drives an account-creation form: SetDetails shows an email, clears the password box and proposes
 * a user name, and each frame Update enables the create button only when the form is complete.
 */
using UnityEngine;
using UnityEngine.UI;
using Text = UnityEngine.UI.Text;

using HardCore.Blackboard;

public class AccountDetails : MonoBehaviour
{
    public InputField userNameField;
    public InputField passwordField;
    public Text emailDisplay;
    public Button createButton;

    private string requiredPassword;

    void Start()
    {
    }

    void Update()
    {
        // Enables creation only when the typed password exactly equals the one passed to
        // SetDetails and the user name is not empty.
        if (passwordField.text == string.Empty || passwordField.text != requiredPassword || userNameField.text == string.Empty)
            createButton.interactable = false;
        else createButton.interactable = true;
    }

    public void SetDetails(string email, string password)
    {
        emailDisplay.text = email;
        passwordField.text = string.Empty;
        requiredPassword = password;

        string[] split = email.Split('@');
        string defaultUserName = split[0];

        userNameField.text = defaultUserName;
    }
}
