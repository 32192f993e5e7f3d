using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using HardCore.Blackboard;

// This is attached to every Player Button on the left side of the screen. It assigns itself 
// the other player's portrait and handles the long press event.

// A major chunk of this code handles the card highlight functionality - if the player
// is holding a valid card, the button highlights.
public class OtherPlayerButton : MonoBehaviour
{
    [SerializeField]
    private UnityEngine.UI.Image portraitImage;

    // Display when we have a valid card selected.
    [SerializeField]
    private GameObject highlight;

    // Display when there's no player here.
    [SerializeField]
    private GameObject noPlayerObject;

    // So that we can communicate with the other player buttons.
    private LongPressButton button;

    // So that this logic is easier.
    private HardCore.Blackboard.Row cachedPlayer;

    public HardCore.Blackboard.Row PlayerInfo
    {
        get
        {
            return cachedPlayer;
        }
    }

    // Do a bunch of custom logic here.
    void Start()
    {
        // For the long-press event and sound component.
        button = GetComponent<LongPressButton>();
    }

    public void Create (HardCore.Blackboard.Row playerInfo)
    {
        // Cache this for communication with other script(s).
        cachedPlayer = playerInfo;

        // Disable the empty object if present.
        noPlayerObject.SetActive(false);

        // Get the card type from Blackboard, from the deck.
        string playerPoliceType = (string)cachedPlayer.Get<Row>("police").Get<HardCore.Blackboard.Text>("id");

        // Get the sprite from the Sprite Manager, from the Player Id.
        portraitImage.sprite = UI.Instance.Assets.GetOtherPlayerSprite(playerPoliceType);

        // Enable the image component.
        portraitImage.gameObject.SetActive(true);

        // Highlight if we can play a card on this player.
        CheckForHighlight(cachedPlayer);
    }

    // Reset so that we can reuse this as a placeholder button.
    public void SetAsEmpty()
    {
        // Reset the state.
        cachedPlayer = null;

        // Disable the empty object if present.
        noPlayerObject.SetActive(true);

        // Enable the image component.
        portraitImage.gameObject.SetActive(false);
    }

    // Triggered via a Unity Event component.
    public void OnClick()
    {
        // Empty placeholder buttons ignore clicks.
        if (cachedPlayer != null)
        {
            // This will get the other player buttone's script.
            OtherPlayersWidget script = GetComponentInParent<OtherPlayersWidget>();

            script.OnClick(cachedPlayer, this);
        }
    }

    // Triggered via a Unity Event component.
    public void OnLongPress()
    {
        if (cachedPlayer != null)
        {
            // This will get the other player buttone's script.
            OtherPlayersWidget script = GetComponentInParent<OtherPlayersWidget>();

            // Passes the LongPressButton found in Start, which may be null if the component is
            // absent.
            script.OnLongPress(cachedPlayer, button);
        }
    }

    public void RedoHighlight()
    {
        if (cachedPlayer != null)
        {
            CheckForHighlight(cachedPlayer);
        }
    }

    // This time based on Air Support cards specifically.
    public void RedoHighlightForAirSupport()
    {
        if (cachedPlayer != null)
        {
            CheckForHighlightAirSupport(cachedPlayer);
        }
    }

    public void SetHighlight(bool shouldHighlight)
    {
        highlight.SetActive(shouldHighlight);
    }

    // Find where I am.
    public Vector2 GetPortraitPosition(RectTransform parent)
    {
        RectTransform rect = portraitImage.GetComponent<RectTransform>();

        // Position is expressed in the given parent's local space, not screen space.
        return rect.GetLocalPointInRectangle(parent);
    }


    // Highlight if we have a police card we can play on the other player.
    private void CheckForHighlight(Row playerInfo)
    {
        // Current state.
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen script = UI.Instance.GameplayScreen;

        // highlighted?
        bool shouldHighlight = false;

        // Phase, used for less checks per potential target!
        string phase = (string)((Query)gameState.CurrentState.state["game"]).First().Get<HardCore.Blackboard.Text>("phase");
        // Other ID.
        string otherPlayerId = (string)playerInfo.Get<HardCore.Blackboard.Text>("playerID");

        // Each card.
        List<Row> cards = (List<Row>)playerInfo.Get<Group<Row>>("hand");

        // Play along with the same index straight through.
        int handIndex = 0;

        foreach (Row card in cards)
        {
            // Stored as a Number, so it goes through float before the int cast.
            int index = (int)(float)card.Get<Number>("index");

            string[] commands = null;

            // Interrogate the phase first so that we don't have to query these every single time.
            switch (phase)
            {
                case "move":
                    // Can be a quick response, but also a police card.
                    commands = new string[] { "COMMIT_FAST_RESPONSE\\" + index, "PLAY_POLICE_CARD\\" + index };

                    break;

                case "action":
                    commands = new string[] { "PLAY_POLICE_CARD\\" + index };

                    break;

                case "emergency":
                    // Both redirecting traffic and requesting assistance go here.
                    commands = new string[] { "COMMIT_REDIRECT_TRAFFIC\\" + index, "REQUEST_ASSISTANCE_CARD\\" + otherPlayerId + "\\" + handIndex };

                    break;

                case "bustpunks":
                    commands = new string[] { "REQUEST_ASSISTANCE_CARD\\" + otherPlayerId + "\\" + handIndex };
                    break;

                case "investigate":
                    commands = new string[] { "REQUEST_ASSISTANCE_CARD\\" + otherPlayerId + "\\" + handIndex };
                    break;

                // Any other phase yields no commands, so no card can highlight.
                default:
                    // Nothing!
                    break;
            }

            // Find out if we have the info we need.
            if (commands != null)
            {
                foreach (string command in commands)
                {
                    if (script.PleaseMayI(command))
                    {
                        // We sure do!
                        shouldHighlight = true;
                        break;
                    }
                }
            }

            // Leave if we've got what we want.
            if (shouldHighlight)
            {
                // Stops at the first playable card since one is enough to light the button.
                break;
            }

            // Next position in the hand.
            ++handIndex;
        }

        // Shine, if we have something.
        highlight.SetActive(shouldHighlight);
    }

    // Same as above, but for Air Support cards.
    private void CheckForHighlightAirSupport(Row playerInfo)
    {
        // Current state.
        GameplayScreen script = UI.Instance.GameplayScreen;

        // Each card.
        List<Row> cards = (List<Row>)playerInfo.Get<Group<Row>>("hand");

        foreach (Row card in cards)
        {
            // Is this an Air Support Card?
            string type = (string)card.Get<HardCore.Blackboard.Text>("type");

            // Only cards whose type is exactly airsupport are considered.
            if (type != "airsupport")
            {
                continue;
            }

            // Get the index for the final command.
            int index = (int)(float)card.Get<Number>("index");

            // List out the scenarios and check if the matching one is valid.
            string[] commands = new string[] {
                "DO_AIR_SUPPORT_PUNK_PLACEMENT_REROLL\\" + index + "\\" + 1,
                "AIR_SUPPORT_BUST_PUNKS\\" + index,
                "AIR_SUPPORT_EMERGENCY\\" + index,
                "AIR_SUPPORT_STOP_EXPLOSION\\" + index,
                "AIR_SUPPORT_REROLL_DEDICATED_OFFICER\\" + index
            };

            foreach (string command in commands)
            {
                if (script.PleaseMayI(command))
                {
                    // Highlight, then leave.
                    highlight.SetActive(true);
                    // This method only ever turns the highlight on; clearing it is left to
                    // SetHighlight or CheckForHighlight.
                    return;
                }
            }
        }
    }
}
