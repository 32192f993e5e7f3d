/*
 * Fills one chat row with its message text and the portrait sprite for a given character name.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatEntry : MonoBehaviour
{
    public Text chatText;
    public Image portraitImage;

    public void SetText(string text)
    {
        chatText.text = text;
    }

    public void SetPlayer(string policeName)
    {
        portraitImage.sprite = UI.Instance.Assets.GetOtherPlayerSprite(policeName);
    }
}
