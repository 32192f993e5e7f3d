/*
 * Game-over dialog: shows its chat button only in online mode, quits by hiding the gameplay
 * screen, and opens that screen's chat window.
 */
using UnityEngine;

public class GameOverDialog : MonoBehaviour 
{
	[SerializeField]
	GameObject chatButton;

	void OnEnable()
	{
		chatButton.SetActive(UI.Instance.FlowMan.OnlineMode);
	}

	public void QuitGame()
	{
		UI.Instance.GameplayScreen.gameObject.SetActive(false);
	}

	public void ShowChat()
	{
		// Passing true also searches inactive children, so a hidden chat window is still found.
		ChatWindow chat = UI.Instance.GameplayScreen.GetComponentInChildren<ChatWindow>(true);
		if (chat)
		{
			chat.ShowWindow();
		}
	}
}
