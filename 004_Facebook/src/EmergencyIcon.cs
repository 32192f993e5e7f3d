/*
 * Shows one emergency event card on the map as a colored icon and opens its detail popup when
 * clicked. Create finds the card in static data by title and color and picks the sprite from a
 * one-letter color code. SetState can later switch to the urgent variant of the same color, and
 * OnClick hands the cached card to the popup handler.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.UI;

public class EmergencyIcon : MonoBehaviour
{
    private Row cachedCard;
    private string cachedColor;

    public Sprite yellowIcon;
    public Sprite redIcon;
    public Sprite blueIcon;
    public Sprite greenIcon;
    public Sprite selectableYellowIcon;
    public Sprite selectableRedIcon;
    public Sprite selectableBlueIcon;
    public Sprite selectableGreenIcon;

    public Sprite yellowIconUrgent;
    public Sprite redIconUrgent;
    public Sprite blueIconUrgent;
    public Sprite greenIconUrgent;
    public Sprite selectableYellowIconUrgent;
    public Sprite selectableRedIconUrgent;
    public Sprite selectableBlueIconUrgent;
    public Sprite selectableGreenIconUrgent;

    public Sprite tail;
    public Sprite selectableTail;

    public void Create(UnityGameState state, string name, string color)
    {
        Row card = ((Query)state.CurrentState.staticData.data["eventCards"]).Where("title", name).Where("color", color).First();
        // If no card matches, any card cached earlier is kept, and the icon is still drawn.
        if (null != card)
        {
            cachedCard = card;
        }

        cachedColor = color;

        SingleIcon icon = gameObject.GetComponent<SingleIcon>();
        // Only "r", "g", "b" and "y" are handled. Any other code leaves the sprite as it was,
        // though the tail and number label are still set.
        switch (color)
        {
            case "r":
                icon.SetIconSprite(redIcon, selectableRedIcon);
                break;

            case "g":
                icon.SetIconSprite(greenIcon, selectableGreenIcon);
                break;

            case "b":
                icon.SetIconSprite(blueIcon, selectableBlueIcon);
                break;

            case "y":
                icon.SetIconSprite(yellowIcon, selectableYellowIcon);
                break;

        }
        icon.SetTailSprite(tail, selectableTail, "emergency");
        icon.SetNumberShown("Emergency");
    }

    public void SetState(string urgency)
    {
        // Only "urgent" changes anything; other values do not switch back to the normal sprite.
        // This relies on cachedColor having been set by Create.
        if (urgency == "urgent")
        {
            SingleIcon icon = gameObject.GetComponent<SingleIcon>();
            switch (cachedColor)
            {
                case "r":
                    icon.SetIconSprite(redIconUrgent, selectableRedIconUrgent);
                    break;

                case "g":
                    icon.SetIconSprite(greenIconUrgent, selectableGreenIconUrgent);
                    break;

                case "b":
                    icon.SetIconSprite(blueIconUrgent, selectableBlueIconUrgent);
                    break;

                case "y":
                    icon.SetIconSprite(yellowIconUrgent, selectableYellowIconUrgent);
                    break;

            }
        }
    }

    public void OnClick()
    {
        // Clicks are ignored while a modal or air-support dialog is open.
        if (!UI.Instance.ModalOrAirSupportDialogIsActive)
        {
            UI.Instance.GameplayScreen.DetailPopupHandler.CreateEmergencyPopup(UI.Instance.GameState.CurrentState, cachedCard, true);
        }
    }
}
