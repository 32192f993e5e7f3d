using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;

/// <summary>
/// Fills one emergency card from its rule row and keeps the state and row so RevealCircumstance and
/// the long-press detail can use them later.
/// </summary>
public class EventCardEmergencyWidget : MonoBehaviour {
    [SerializeField] private Image backgroundImage;
    [SerializeField] private UnityEngine.UI.Text titleText;
    [SerializeField] private GameObject armedAndDangerousObject;
    [SerializeField] private GameObject punksObject;
    [SerializeField] private UnityEngine.UI.Text punksText;
    [SerializeField] private UnityEngine.UI.Text locationText;
    [SerializeField] private UnityEngine.UI.Text blockText;
    [SerializeField] private Image reportImage;
    [SerializeField] private UnityEngine.UI.Text extraInfoText;

    [SerializeField] private GameObject unknownCircumstancesObject;
    [SerializeField] private Image knownCircumstanceImage;

    [SerializeField] private UnityEngine.UI.Text difficultyText;

    [SerializeField] private Image rewardOneImage;
    [SerializeField] private Image rewardTwoImage;
    [SerializeField] private GameObject rewardOrObject;
    [SerializeField] private GameObject rewardAndObject;

    [SerializeField] private UnityEngine.UI.Text filingCodeText;

    private GaldaTec.RulesEngine.GameState cachedState;
    private Row cachedInfo;

    /// <summary>
    /// showCircumstanceIfKnown only matters for cards flagged unknownCircumstances; with it false
    /// such a card always shows the hidden marker.
    /// </summary>
    public void SetInfo(GaldaTec.RulesEngine.GameState state, Row cardInfo, bool showCircumstanceIfKnown) {
        cachedState = state;
        cachedInfo = cardInfo;

        // Get the color of the card
        string color = (string)cardInfo.Get<Text>("color");
        backgroundImage.sprite = UI.Instance.Assets.GetEventCardBackground(color);

        // Get the special event card
        int index = (int)(float)cardInfo.Get<Number>("index");
        EventCard eventCard = UI.Instance.Assets.GetEventCard(index);

        // Set title
        titleText.text = (string)cardInfo.Get<Text>("title");

        // Show the Armed and Dangerous tag if the index matches
        armedAndDangerousObject.SetActive(index == 15);

        // Set punks
        int punks = (int)(float)cardInfo.Get<Number>("punks");
        // Zero punks hides the badge entirely; any other value is shown with a plus sign, so -2
        // would read "+-2".
        if (punks == 0) {
            punksObject.SetActive(false);
        }
        else {
            punksObject.SetActive(true);
            punksText.text = "+" + punks;
        }

        // Determine what to show of the extra info. It can either be a
        // penalty text or a traffic text.
        string penalty = (string)cardInfo.Get<Text>("penalty");
        // A penalty wins over the traffic text, so a traffic card with a penalty shows the penalty
        // line.
        if (!string.IsNullOrEmpty(penalty)) {
            // This emergency card has a penalty so we should show that
            extraInfoText.gameObject.SetActive(true);
            extraInfoText.text = UI.Instance.Assets.eventCardPenaltyText;
        }
        else if ((Value)cardInfo.Get<Text>("type") == (Value)"traffic") {
            // Traffic cards don't have a penalty, they just have a text that
            // asks you to "check the traffic roster"
            extraInfoText.gameObject.SetActive(true);
            extraInfoText.text = UI.Instance.Assets.trafficCardText;
        } else {
            // If it does not have a penalty (e.g. the card doesn't directly punish the player),
            // just set the info to inactive.
            extraInfoText.gameObject.SetActive(false);
        }

        // Set the location of this report.
        locationText.text = eventCard.location;
        blockText.text = eventCard.block;
        reportImage.sprite = eventCard.reportSprite;

        // Adjust the report aspect to the sprite.
        // This is to make sure the broadcast is drawn in the correct aspect.
        if(reportImage.sprite) {
            AspectRatioFitter aspectRatio = reportImage.GetComponent<AspectRatioFitter>();
            if (aspectRatio) {
                float width = reportImage.sprite.rect.width;
                float height = reportImage.sprite.rect.height;
                // A 400 by 200 sprite gives a ratio of 2; a zero height falls back to 1 to avoid
                // dividing by zero.
                aspectRatio.aspectRatio = height > 0 ? width / height : 1;
            }
        }

        // Set the circumstances of this emergency.
        bool unknownCircumstances = (bool)cardInfo.Get<Bool>("unknownCircumstances");
        // Several emergencies are in play at once, so the drawn circumstance lives on the matching
        // instance in currentEmergencies, matched by index; the first match wins.
        if (unknownCircumstances && showCircumstanceIfKnown) {
            // Get the right circumstances for the card instance on the currentEmergencies so that the cards can have different
            // drawn circumstances
            Row cardInstance = null;
            foreach (Row e in ((Query)state.state["currentEmergencies"]).Get()) {
                Row card = e.Get<Row>("card");
                if ((int)(float)card.Get<Number>("index") == (int)(float)cardInfo.Get<Number>("index")) {
                    cardInstance = e;
                    break;
                }
            }

            // Set the correct image
            if (cardInstance != null) {
                if ((bool)cardInstance.Get<Bool>("circumstanceHidden")) {
                    unknownCircumstancesObject.SetActive(true);
                    if (knownCircumstanceImage) {
                        knownCircumstanceImage.gameObject.SetActive(false);
                    }
                }
                else {
                    unknownCircumstancesObject.SetActive(false);
                    if (knownCircumstanceImage) {
                        knownCircumstanceImage.gameObject.SetActive(true);
                        string circumstanceType = (string)cardInstance.Get<Row>("circumstance").Get<Text>("type");

                        UnknownCircumstance circumstance = UI.Instance.Assets.GetUnknownCircumstance(circumstanceType);
                        knownCircumstanceImage.sprite = circumstance.sprite;
                    }
                }

            }
        }
        else {
            // Some cards never have any circumstances on them, like traffic cards
            if (knownCircumstanceImage) {
                knownCircumstanceImage.gameObject.SetActive(false);
            }
            unknownCircumstancesObject.SetActive(unknownCircumstances);
        }
        
        // Set difficulty of this emergency
        difficultyText.text = ((int)(float)cardInfo.Get<Number>("difficulty")).ToString();

        // Set the reward and alternative reward icons
        List<Text> reward = (List<Text>)cardInfo.Get<Group<Text>>("reward");
                                                      
        // Some cards fill the reward instead of the reward and alternate reward. Search for cards which
        // use "and" first, since those are filled
        if (reward.Count == 2) {
            rewardAndObject.SetActive(true);
            rewardOrObject.SetActive(false);
            rewardOneImage.sprite = UI.Instance.Assets.GetRewardChoice((string)reward[0]).sprite;
            rewardTwoImage.sprite = UI.Instance.Assets.GetRewardChoice((string)reward[1]).sprite;
        }
        else {
            List<Text> alternateReward = (List<Text>)cardInfo.Get<Group<Text>>("alternateReward");

            rewardAndObject.SetActive(false);
            rewardOrObject.SetActive(true);

            rewardOneImage.sprite = UI.Instance.Assets.GetRewardChoice((string)reward[0]).sprite;
            rewardTwoImage.sprite = UI.Instance.Assets.GetRewardChoice((string)alternateReward[0]).sprite;
        }

        // Finally set the filing code
        filingCodeText.text = eventCard.filingCode;
    }

    /// <summary>
    /// Overrides the printed difficulty without changing the cached row.
    /// </summary>
    public void SetDifficulty(int difficulty) {
        difficultyText.text = difficulty.ToString();
    }

    /// <summary>
    /// Relies on SetInfo having run first, since it reads the cached state and row; the hidden
    /// marker is cleared even when no matching instance is found.
    /// </summary>
    public void RevealCircumstance() {
        unknownCircumstancesObject.SetActive(false);

        // Get the right circumstances for the card instance on the currentEmergencies so that the cards can have different
        // drawn circumstances
        Row cardInstance = null;
        foreach (Row e in ((Query)cachedState.state["currentEmergencies"]).Get()) {
            Row card = e.Get<Row>("card");
            if ((int)(float)card.Get<Number>("index") == (int)(float)cachedInfo.Get<Number>("index")) {
                cardInstance = e;
                break;
            }
        }

        if (cardInstance != null && knownCircumstanceImage) {
            knownCircumstanceImage.gameObject.SetActive(true);
            string circumstanceType = (string)cardInstance.Get<Row>("circumstance").Get<Text>("type");

            UnknownCircumstance circumstance = UI.Instance.Assets.GetUnknownCircumstance(circumstanceType);
            knownCircumstanceImage.sprite = circumstance.sprite;
        }
    }

    /// <summary>
    /// Shows the detail with the state cached at SetInfo, not the current one.
    /// </summary>
    public void OnLongPress() {
        UI.Instance.GameplayScreen.DetailPopupHandler.ShowEventCardDetail(cachedState, cachedInfo);
    }

    public void OnLongPressReleased() {
        UI.Instance.GameplayScreen.DetailPopupHandler.HideEventCardDetail();
    }
}
