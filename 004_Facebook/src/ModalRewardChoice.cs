using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Data and handling for a rewards choice dialog
/// </summary>
public class ModalRewardChoice : MonoBehaviour
{
    #region Inspector Assigned
    [SerializeField]
    private Image rewardImage;
    [SerializeField]
    private Text descriptionText;
    [SerializeField]
    private GameObject unavailable;
    #endregion

    /// <summary>
    /// Populates the modal card
    /// </summary>
    /// <param name="choice">The reward choice to display</param>
    public void SetInfo(RewardChoice choice)
    {
        rewardImage.sprite = choice.sprite;
        descriptionText.text = choice.description;
    }

    /// <summary>
    /// Marks this reward choice as unavailable.
    /// This is used for idntelligence files, which are marked unavailble
    /// after being used once.
    /// </summary>
    public void SetUnavailable(bool state)
    {
        unavailable.SetActive(state);
    }
}
