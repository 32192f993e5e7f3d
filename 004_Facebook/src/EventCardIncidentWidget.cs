/*
 * Fills an incident card from a rules-engine row: the row gives the title and an index, and the
 * index picks an EventCard asset for location, block, description, clerk and picture. The row is
 * cached for the long-press detail popup.
 */
using UnityEngine;
using UnityEngine.UI;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

public class EventCardIncidentWidget : MonoBehaviour {
    [SerializeField] private UnityEngine.UI.Text titleText;
    [SerializeField] private UnityEngine.UI.Text locationText;
    [SerializeField] private UnityEngine.UI.Text blockText;
    [SerializeField] private UnityEngine.UI.Text descriptionText;
    [SerializeField] private Image incidentImage;
    [SerializeField] private UnityEngine.UI.Text clerkText;

    private Row cachedInfo;

    public void SetInfo(Row cardInfo) {
        cachedInfo = cardInfo;

        // The index is stored as a float Number, so it is cast through float and truncated to int.
        int index = (int)(float)cardInfo.Get<Number>("index");
        EventCard eventCard = UI.Instance.Assets.GetEventCard(index);

        titleText.text = (string)cardInfo.Get<Text>("title");
        locationText.text = eventCard.location;
        blockText.text = eventCard.block;
        descriptionText.text = eventCard.specialDescription;
        clerkText.text = eventCard.incidentClerk;
        incidentImage.sprite = eventCard.reportSprite;

        // A 400x200 sprite sets the ratio to 2; a zero height falls back to 1.
        if (incidentImage.sprite != null) {
            AspectRatioFitter aspectRatio = incidentImage.GetComponent<AspectRatioFitter>();
            if (aspectRatio) {
                float width = incidentImage.sprite.rect.width;
                float height = incidentImage.sprite.rect.height;
                aspectRatio.aspectRatio = height > 0 ? width / height : 1;
            }
        }
    }

    public void OnLongPress() {
        // The popup gets the game state that is current at press time.
        UI.Instance.GameplayScreen.DetailPopupHandler.ShowEventCardDetail(UI.Instance.GameState.CurrentState, cachedInfo);
    }

    public void OnLongPressReleased() {
        UI.Instance.GameplayScreen.DetailPopupHandler.HideEventCardDetail();
    }

}
