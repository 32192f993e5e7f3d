/*
 * Shows a player's vehicle on the map as a portrait icon taken from the UI assets and passes
 * clicks on to the game state. CreateSupport sets up a fixed support-vehicle icon. Create stores
 * the player id and then calls TestForUpdate, which can be called again later and rebuilds the
 * sprites only when the player's police id changes. Draggable and ActAsButton turn dragging and
 * the alternate look on the SingleIcon on or off.
 */
using UnityEngine;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;

public class PlayerIcon : MonoBehaviour
{
    private string playerId;
    private string policeName;

    public Sprite Tail;
    public Sprite YouTail;
    public Sprite ClickableTail;

    public void CreateSupport()
    {
        var portrait = UI.Instance.Assets.GetBobbleHeadSprite("No Character");
        var yourPortrait = UI.Instance.Assets.GetYourBobbleHeadSprite("No Character");
        var icon = gameObject.GetComponent<SingleIcon>();
        icon.SetIconSprite(portrait, yourPortrait);
        icon.SetTailSprite(Tail, YouTail, "player");

        var clickablePortrait = UI.Instance.Assets.GetClickableBobbleHeadSprite("No Character");
        var draggablePortrait = UI.Instance.Assets.GetDraggableBobbleHeadSprite("No Character");
        icon.SetAlternateData(clickablePortrait, ClickableTail);
        icon.SetAlternateDragData(draggablePortrait, ClickableTail);
        icon.SetDragParent(UI.Instance.GameplayScreen.IconHolder, true);
        icon.SetClickFunction(Clicked);
        icon.SetTapEqualsClick();

        playerId = "supportVehicle";
        policeName = null;
    }

    public void Create(Row player)
    {
        playerId = (string)player.Get<Text>("playerID");
        // Resetting to null means TestForUpdate redraws whenever the player has a police row. With
        // no police row the name stays null, so no portrait sprites are set here.
        policeName = null;

        var icon = gameObject.GetComponent<SingleIcon>();
        icon.SetClickFunction(Clicked);
        icon.SetTapEqualsClick();

        TestForUpdate(player);
    }

    public void TestForUpdate(Row player)
    {
        var police = player.Get<Row>("police");
        // The null-conditional operator gives null when there is no police row.
        var name = (string)police?.Get<Text>("id");
        if (name != policeName)
        {
            _Changed(name);
            policeName = name;
        }
    }

    private void _Changed(string name)
    {
        var icon = gameObject.GetComponent<SingleIcon>();

        var portrait = UI.Instance.Assets.GetBobbleHeadSprite(name);
        var yourPortrait = UI.Instance.Assets.GetYourBobbleHeadSprite(name);
        icon.SetIconSprite(portrait, yourPortrait);
        // Uses the "mePlayer" tail tag, unlike the "player" tag used by the support icon.
        icon.SetTailSprite(Tail, YouTail, "mePlayer");

        var clickablePortrait = UI.Instance.Assets.GetClickableBobbleHeadSprite(name);
        var draggablePortrait = UI.Instance.Assets.GetDraggableBobbleHeadSprite(name);
        icon.SetAlternateData(clickablePortrait, ClickableTail);
        icon.SetAlternateDragData(draggablePortrait, ClickableTail);
        icon.SetDragParent(UI.Instance.GameplayScreen.IconHolder, true);
    }

    public void Draggable(bool isDraggable)
    {
        var icon = gameObject.GetComponent<SingleIcon>();
        icon.AllowDrag(isDraggable);
        icon.SetBig(isDraggable);
        // Pulsing is only switched on here; passing false does not turn it off.
        if (isDraggable)
        {
            icon.SetPulsing(true);
        }
    }

    /// <summary>
    /// This method and CurrentPolice both pass the given flag to SelectablePolice.
    /// </summary>
    void Selectable(bool isSelectable)
    {
        var icon = gameObject.GetComponent<SingleIcon>();
        icon.SelectablePolice(isSelectable);
    }
    void CurrentPolice(bool isSelectable)
    {
        var icon = gameObject.GetComponent<SingleIcon>();
        icon.SelectablePolice(isSelectable);
    }

    void Undercover(bool undercover)
    {
        var icon = gameObject.GetComponent<SingleIcon>();
        icon.SetUndercover(undercover);
    }

    public void Clicked()
    {
        // A null or empty id falls back to the support vehicle.
        UI.Instance.GameState.ClickedOnVehicleIcon(string.IsNullOrEmpty(playerId) ? "supportVehicle" : playerId);
    }

    public void ActAsButton(bool shouldActAsButton)
    {
        var icon = gameObject.GetComponent<SingleIcon>();
        icon.SetAlternate(shouldActAsButton);
    }

}
