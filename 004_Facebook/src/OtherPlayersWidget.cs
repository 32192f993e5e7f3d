using UnityEngine;
using UnityEngine.Events;
using HardCore.Blackboard;

// Holds the other players' buttons on the left side of the screen and acts for them.
public class OtherPlayersWidget : MonoBehaviour
{
    [SerializeField]
    private CharacterCardWidget characterCard = null;

    // A click opens that player's hand.
    public void OnClick(Row player, OtherPlayerButton button)
    {
        UI.Instance.GameplayScreen.AllPlayersWidget.OpenHand((string)player.Get<HardCore.Blackboard.Text>("playerID"));
    }

    // A long press shows the player's character card until the press is let go.
    public void OnLongPress(Row player, LongPressButton button)
    {
        characterCard.SetInfo(UI.Instance.GameState.CurrentState, player);
        characterCard.Open(UI.Instance.OpenCharacterCardTransform);

        if (button)
        {
            UnityAction close = null;
            close = () =>
            {
                button.onLongPressReleased.RemoveListener(close);
                characterCard.Close();
            };
            button.onLongPressReleased.AddListener(close);
        }
    }
}
