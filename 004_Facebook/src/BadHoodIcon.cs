/*
 * Drives a map icon for punks at one location. Create sets up its SingleIcon; SetLocation,
 * SetState and SetQuantity then cache values and swap sprites, and OnClick acts on the game phase
 * read from the blackboard. Create must run first, because it fetches the SingleIcon that the
 * other methods use. The gang and murderer flags decide whether later quantity changes still alter
 * the sprite.
 */
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class BadHoodIcon : MonoBehaviour
{
    private int cachedLocation;
    private int cachedQuantity;

    public Sprite Icon1;
    public Sprite Icon2;
    public Sprite Icon3;
    public Sprite SelectableIcon1;
    public Sprite SelectableIcon2;
    public Sprite SelectableIcon3;
    public Sprite SelectableTail;
    public Sprite Gang;
    public Sprite SelectableGang;
    public Sprite Murderer;
    public Sprite SelectableMurderer;

    private bool isGang = false;
    private bool isMurderer = false;
    public Sprite Tail;

    private SingleIcon icon;

    public void Create()
    {
        icon = gameObject.GetComponent<SingleIcon>();
        icon.SetIconSprite(Icon1, SelectableIcon1);
        icon.SetTailSprite(Tail, SelectableTail, "punk");
        icon.SetNumberShown("Punk");
        isGang = false;
    }

    public void SetLocation(int location)
    {
        cachedLocation = location;
    }

    /// <summary>
    /// Any state other than "gang" clears the gang flag but does not restore a sprite. "murderer"
    /// also hides the number, and nothing in this class ever clears the murderer flag.
    /// </summary>
    public void SetState(string state)
    {
        if (state == "gang")
        {
            isGang = true;
            icon.SetIconSprite(Gang, SelectableGang);
        }
        else
        {
            isGang = false;
        }

        if (state == "murderer")
        {
            icon.SetIconSprite(Murderer, SelectableMurderer);
            isMurderer = true;
            icon.SetNumberShown("None");
        }
    }

    /// <summary>
    /// The quantity is always cached, even when the sprite stays as it is. A murderer returns first
    /// and a gang keeps the gang sprite. Only 1, 2 or 3 choose a numbered sprite; any other count
    /// leaves the current one.
    /// </summary>
    public void SetQuantity(int quantity)
    {
        cachedQuantity = quantity;
        if(isMurderer)
        {
            return;
        }

        if(isGang)
        {
            icon.SetIconSprite(Gang, SelectableGang);
        }
        else if (quantity == 1)
        {
            icon.SetIconSprite(Icon1, SelectableIcon1);
        }
        else if (quantity == 2)
        {
            icon.SetIconSprite(Icon2, SelectableIcon2);
        }
        else if (quantity == 3)
        {
            icon.SetIconSprite(Icon3, SelectableIcon3);
        }
    }

    public void OnClick()
    {
        var state = UI.Instance.GameState;

        HardCore.Blackboard.Row gameData = ((HardCore.Blackboard.Query)state.CurrentState.state["game"]).First();
        string phase = (string)gameData.Get<HardCore.Blackboard.Text>("phase");
        switch (phase)
        {
            case "cityknowledge_choice":
                if (state.IsDisplayingRerollPunksAtLocation(cachedLocation))
                {
                    state.FakeRemovePunk(cachedLocation);
                    state.CityKnowledgeChoiceMade();
                    // The escaped backslash gives a single separator, so location 4 sends
                    // CHOICE_CITYKNOWLEDGE_REROLL\4.
                    state.SetCommand("CHOICE_CITYKNOWLEDGE_REROLL\\" + cachedLocation);
                }
                break;

            case "placePunksAirSupport":
                if (state.IsDisplayingRerollPunksAtLocation(cachedLocation))
                {
                    state.FakeRemovePunk(cachedLocation);
                    // Removes one punk locally: a stack of 3 drops to 2 and shows Icon2, while
                    // removing the last punk destroys the icon. No command is sent in this phase.
                    if (cachedQuantity > 1)
                    {
                        SetQuantity(cachedQuantity - 1);
                    }
                    else
                    {
                        Destroy(gameObject);
                    }
                }
                break;

            default:
                if (!UI.Instance.ModalOrAirSupportDialogIsActive) {
                    UI.Instance.GameplayScreen.DetailPopupHandler.CreateBadHoodPopup(cachedLocation, cachedQuantity, true);
                }
                break;
        }
    }
}
