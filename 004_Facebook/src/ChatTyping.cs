/*
 * Sends whatever is typed in the chat input to ChatWindow when editing ends, then empties the box.
 */
using UnityEngine;

using UnityEngine.UI;

using HardCore.Blackboard;


public class ChatTyping : MonoBehaviour
{
    public UnityEngine.UI.InputField Input;
    public ChatWindow ChatWindow;

    InputField.SubmitEvent submit;

    void Start()
    {
        submit = new InputField.SubmitEvent();
        submit.AddListener(SubmitInput);
        // Replaces any end-edit handlers set on the field with this single submit listener.
        Input.onEndEdit = submit;
    }

    void Update()
    {
    }

    private void SubmitInput(string value)
    {
        ChatWindow.Send(value);
        // Clearing after Send readies the box for the next message; Send ignores empty text.
        Input.text = string.Empty;
    }
}
