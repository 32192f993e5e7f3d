/*
 * Fills a separate, non-interactive card view from a card row, the same way
 * PlayerPoliceCard.SetInfo does: the type picks the portrait, title and description, and icon with
 * iconcount picks the icon.
 */
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.UI;

public class PoliceCardDetail : MonoBehaviour {
  [SerializeField]
  private Image portraitImage = null;
  [SerializeField]
  private Image iconImage = null;
  [SerializeField]
  private UnityEngine.UI.Text titleText = null;
  [SerializeField]
  private UnityEngine.UI.Text descriptionText = null;

  public void SetInfo(Row cardInfo) {
    string cardType = (string)cardInfo.Get<HardCore.Blackboard.Text>("type");
    string icon = (string)cardInfo.Get<HardCore.Blackboard.Text>("icon");
    int iconCount = (int)(float)cardInfo.Get<Number>("iconcount");

    iconImage.sprite = UI.Instance.Assets.GetPoliceCardIconSprite(icon, iconCount);

    var info = UI.Instance.Assets.GetPoliceCardInfo(cardType);
    portraitImage.sprite = info.sprite;
    // The title is wrapped in rich-text bold tags.
    titleText.text = "<b>" + info.displayName + "</b>";
    descriptionText.text = info.description;
  }
}
