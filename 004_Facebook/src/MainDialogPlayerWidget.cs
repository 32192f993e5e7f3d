/*
 * Fills one player entry in the main dialog from a blackboard player row. It sets a portrait
 * chosen by police id and by whether this is the current player, a skill icon for the given type,
 * and a count badge. A null player leaves the widget unchanged.
 */
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.UI;

public class MainDialogPlayerWidget : MonoBehaviour
{
	[SerializeField]
	private Image portraitImage;

	[SerializeField]
	private Image skillImage;

	[SerializeField]
	private GameObject countPip;

	[SerializeField]
	private UnityEngine.UI.Text countText;

	public void SetInfo(Row player, string type, int count, bool currentPlayer)
	{
		if (player != null)
		{
			Row row = player.Get<Row>("police");
			if (row != null)
			{
				string id = (string)row.Get<HardCore.Blackboard.Text>("id");
				Sprite sprite = null;
				if (currentPlayer)
				{
					sprite = UI.Instance.Assets.GetActivePlayerSprite(id);
				}
				else
				{
					sprite = UI.Instance.Assets.GetOtherPlayerSprite(id);
				}
				this.portraitImage.sprite = sprite;
			}
			this.skillImage.sprite = UI.Instance.Assets.GetPoliceCardIconSprite(type, 1);
			// A count of 1 hides the pip and the number; any other value, including 0, shows them.
			if (count == 1)
			{
				this.countPip.SetActive(false);
				this.countText.gameObject.SetActive(false);
			}
			else
			{
				this.countPip.SetActive(true);
				this.countText.gameObject.SetActive(true);
				this.countText.text = count.ToString();
			}
		}
	}
}
