using UnityEngine;
using UnityEngine.UI;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

/// <summary>
/// Data and handling for police cards attach to modal dialogs
/// </summary>
[RequireComponent(typeof(LongPressButton))]
public class ModalPoliceCard : MonoBehaviour
{
    #region Inspector Assigned

    [SerializeField]
    private Image portraitImage;
    [SerializeField]
    private Image iconImage;
    [SerializeField]
    private UnityEngine.UI.Text titleText;
    #endregion

    /// <summary>
    /// Kept so that long-press detail views and discard commands can read the card row later.
    /// </summary>
    private Row cachedCardInfo;
    private LongPressButton button;

    /// <summary>
    /// Information about the cached card
    /// </summary>
    public Row CardInfo { get { return cachedCardInfo; } }

    private void Awake()
    {
        button = GetComponent<LongPressButton>();
        // Listeners are added in Awake, so the LongPressButton required on this object must
        // already exist.
        button.onLongPress.AddListener(OnLongPress);
        button.onLongPressReleased.AddListener(OnLongPressReleased);
    }

    /// <summary>
    /// Populates the modal card
    /// </summary>
    /// <param name="cardInfo">Everything needed to create and close this card later</param>
    /// <param name="handIndex">The initial position in the user's hand</param>
    public void SetInfo(Row cardInfo, int handIndex)
    {
        cachedCardInfo = cardInfo;

        string type = (string)cardInfo.Get<Text>("type");
        string icon = (string)cardInfo.Get<Text>("icon");
        int iconCount = (int)cardInfo.Get<Number>("iconcount");

        PoliceCardInfo cardData = UI.Instance.Assets.GetPoliceCardInfo(type);
        Sprite iconSprite = UI.Instance.Assets.GetPoliceCardIconSprite(icon, iconCount);

        portraitImage.sprite = cardData.sprite;
        titleText.text = cardData.displayName;
        iconImage.sprite = iconSprite;
    }

    /// <summary>
    /// Show a trapezoid detail ui
    /// </summary>
    private void OnLongPress()
    {
        // Looks upward at press time, so the card works under any dialog that implements
        // IPoliceCardDialog. Outside one it does nothing.
        IPoliceCardDialog dialog = GetComponentInParent<IPoliceCardDialog>();
        if (dialog != null)
        {
            dialog.ShowDetail(cachedCardInfo);
        }
    }

    /// <summary>
    /// Hide the trapezoid detail ui
    /// </summary>
    private void OnLongPressReleased()
    {
        IPoliceCardDialog dialog = GetComponentInParent<IPoliceCardDialog>();
        if (dialog != null)
        {
            dialog.HideDetail();
        }
    }
}
