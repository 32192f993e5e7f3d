/*
 * Fills a memorandum card from a rules-engine row: the title comes from the row, while sender,
 * description and picture come from the EventCard asset chosen by the row's index. The cached row
 * backs the long-press detail popup.
 */
using UnityEngine;
using UnityEngine.UI;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

public class EventCardMemorandumWidget : MonoBehaviour {
    [SerializeField] private UnityEngine.UI.Text titleText;

    [SerializeField] private UnityEngine.UI.Text fromText;
    [SerializeField] private UnityEngine.UI.Text descriptionText;
    [SerializeField] private Image memoImage;

    private Row cachedInfo;

    public void SetInfo(Row cardInfo) {
        cachedInfo = cardInfo;

        int index = (int)(float)cardInfo.Get<Number>("index");
        EventCard eventCard = UI.Instance.Assets.GetEventCard(index);

        titleText.text = (string)cardInfo.Get<Text>("title");
        fromText.text = eventCard.memorandumFrom;
        descriptionText.text = eventCard.specialDescription;
        memoImage.sprite = eventCard.reportSprite;

        // With no sprite the fitter keeps its old ratio; otherwise width over height is used, or 1
        // when height is zero.
        if(memoImage.sprite != null) {
            AspectRatioFitter aspectRatio = memoImage.GetComponent<AspectRatioFitter>();
            if (aspectRatio) {
                float width = memoImage.sprite.rect.width;
                float height = memoImage.sprite.rect.height;
                aspectRatio.aspectRatio = height > 0 ? width / height : 1;
            }
        }
    }

    public void OnLongPress() {
        // Reads the current game state at press time rather than caching one.
        UI.Instance.GameplayScreen.DetailPopupHandler.ShowEventCardDetail(UI.Instance.GameState.CurrentState, cachedInfo);
    }

    public void OnLongPressReleased() {
        UI.Instance.GameplayScreen.DetailPopupHandler.HideEventCardDetail();
    }

}
