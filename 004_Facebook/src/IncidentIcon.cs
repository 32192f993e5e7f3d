/*
 * Shows a special incident card as a map icon and opens the matching popup on click. Awake fills
 * two static lookup tables that map a card's "special" key to its normal and selectable sprites.
 * Create reads that key from the card to pick the sprites. OnClick opens a memorandum popup for
 * the Escort Van card and an incident popup for any other card.
 */
using System.Collections.Generic;
using GaldaTec.RulesEngine;
using HardCore;
using HardCore.Blackboard;
using UnityEngine;

public class IncidentIcon : MonoBehaviour
{

    private GameState cachedGameState;
    private Row cachedCard;

    public Sprite Icon_Jailbreak;
    public Sprite Icon_Riot;
    public Sprite Icon_Amok;
    public Sprite Icon_StolenCar;
    public Sprite Icon_GasLeak;
    public Sprite Icon_EscortVan;
    public Sprite SelectableIcon_Jailbreak;
    public Sprite SelectableIcon_Riot;
    public Sprite SelectableIcon_Amok;
    public Sprite SelectableIcon_StolenCar;
    public Sprite SelectableIcon_GasLeak;
    public Sprite SelectableIcon_EscortVan;
    public Sprite Tail;
    public Sprite SelectableTail;

    /// <summary>
    /// Shared by all instances and filled only by the first Awake, so sprites assigned on later
    /// instances are never read.
    /// </summary>
    static Dictionary<string, Sprite> normalIcon;
    static Dictionary<string, Sprite> selectableIcon;
    public void Awake()
    {
        if(null != normalIcon)
        {
            return;
        }

        normalIcon = new Dictionary<string, Sprite>();
        selectableIcon = new Dictionary<string, Sprite>();

        normalIcon["jailBreak"] = Icon_Jailbreak;
        normalIcon["streetRiot"] = Icon_Riot;
        normalIcon["detaineesRunAmok"] = Icon_Amok;
        normalIcon["carTheft"] = Icon_StolenCar;
        normalIcon["gasLeak"] = Icon_GasLeak;
        normalIcon["escortVan"] = Icon_EscortVan;
        selectableIcon["jailBreak"] = SelectableIcon_Jailbreak;
        selectableIcon["streetRiot"] = SelectableIcon_Riot;
        selectableIcon["detaineesRunAmok"] = SelectableIcon_Amok;
        selectableIcon["carTheft"] = SelectableIcon_StolenCar;
        selectableIcon["gasLeak"] = SelectableIcon_GasLeak;
        selectableIcon["escortVan"] = SelectableIcon_EscortVan;
    }

    public void Create(GameState gameState, Row eventCard)
    {
        // With a null card, nothing is cached or drawn.
        if (null != eventCard)
        {
            cachedGameState = gameState;
            cachedCard = eventCard;

            var special = (string)eventCard.Get<Text>("special");
            SingleIcon icon = gameObject.GetComponent<SingleIcon>();
            // The Dictionary indexer throws KeyNotFoundException for any special key that is not
            // among the six added in Awake.
            icon.SetIconSprite(normalIcon[special], selectableIcon[special]);
            icon.SetTailSprite(Tail, SelectableTail, "emergency");
            icon.SetNumberShown("Special");
        }
    }

    public void OnClick()
    {
        if (!UI.Instance.ModalOrAirSupportDialogIsActive)
        {
            var name = (string)cachedCard.Get<Text>("title");
            // This branch checks the card title, not the special key used to pick the sprite.
            if(name == "Escort Van")
            {
                UI.Instance.GameplayScreen.DetailPopupHandler.CreateMemorandumPopup(cachedGameState, cachedCard);
            }
            else
            {
                UI.Instance.GameplayScreen.DetailPopupHandler.CreateIncidentPopup(cachedGameState, cachedCard, true);
            }
        }
    }
}
