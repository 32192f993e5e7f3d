using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using HardCore.Blackboard;

// Draggable player portrait for choosing who takes optional training.
public class OptionalTrainingDraggable : DraggableWidget
{
    [SerializeField]
    private OptionalTrainingDropArea dropArea;
    [SerializeField]
    private RectTransform topParent;

    private Image image;

    private RectTransform cachedParent;
    private string playerId;
    private bool chosen = false;

    public RectTransform TopParent
    {
        get
        {
            return topParent;
        }
    }

    public string PlayerID
    {
        get
        {
            return playerId;
        }
    }

    public void Create(Row player)
    {
        chosen = false;

        // Cache this for the snap back.
        cachedParent = RectTransform.parent as RectTransform;

        // Get our serialized settings as a start.
        image = GetComponent<Image>();

        // Register ourselves with our events, though we really don't need to.
        onDragBeginExt = OnDragBegin;
        onDragEndExt = OnDragEnd;

        // Cache this for later!
        playerId = (string)player.Get<HardCore.Blackboard.Text>("playerID");

        // Get the card type from Blackboard, from the deck.
        string playerPoliceType = (string)player.Get<Row>("police").Get<HardCore.Blackboard.Text>("id");

        // Get the sprite from the Sprite Manager, from the Player Id.
        image.sprite = UI.Instance.Assets.GetActivePlayerSprite(playerPoliceType);
    }

    // Moves the image to the drop target. Updates the Drop Area's draggable.
    // Called by the button.
    public void ChoosePlayer()
    {
        chosen = true;

        // Update our drop zone (which updates its draggable child).
        dropArea.AssignDraggable(this);
    }

    public void UnchoosePlayer()
    {
        // Move back to the button and then reset position.
        chosen = false;

        RectTransform.SetParent(cachedParent);
        RectTransform.anchoredPosition = Vector2.zero;

        dropArea.RemoveDraggable();
    }


    private void OnDragBegin(PointerEventData eventData)
    {
        // So that we can drag ourselves outside of the button area.
        image.raycastTarget = false;

        // To make sure we're always visible.
        RectTransform.SetParent(GetComponentInParent<OptionalTrainingDialog>().transform);

        // Highlights the drop target.
        if (dropArea)
        {
            dropArea.ActivateHighlight();
        }
    }

    private void OnDragEnd(PointerEventData eventData)
    {
        // Hide the drop target.
        if (dropArea)
        {
            dropArea.DeactivateHighlight();
        }

        // We do simple snap-back if we don't hit an IDragDropTarget.
        IDragDropTarget dropTarget = null;

        // Check if we hit a valid drop target.
        if (eventData.pointerCurrentRaycast.gameObject != null)
        {
            dropTarget = eventData.pointerCurrentRaycast.gameObject.GetComponent<IDragDropTarget>();
        }

        if (dropTarget != null)
        {
            // The drop area answers true only when empty, so dropping back onto the area that
            // already holds this portrait counts as a failure and triggers an unchoose.
            bool dropResult = dropTarget.OnDragDrop(eventData);

            OptionalTrainingDropArea opDrop = dropTarget as OptionalTrainingDropArea;

            // If we've dropped on something and it's our own drop area, just choose ourselves again.
            if (dropResult && opDrop != null && opDrop == dropArea)
            {
                // Mark ourselves as done.
                // Send this data to the server.
                TryChooseMe();
            }
            else
            {
                // Dropped on something invalid? Snap back.
                TryUnchooseMe();
            }
        }
        else
        {
            // Not dropped on anything at all? Snap back.
            TryUnchooseMe();
        }

        // Restored last so the raycasts used above still see through the portrait.
        image.raycastTarget = true;
    }

    private void TryChooseMe()
    {
        // Current state.
        UnityGameState gameState = UI.Instance.GameState;

        // Is this a valid move?
        GameplayScreen script = UI.Instance.GameplayScreen;

        // Commands use a backslash separator, e.g. OPTIONAL_TRAINING_CHOOSE_PLAYER\ followed by
        // the player id.
        string command = "OPTIONAL_TRAINING_CHOOSE_PLAYER\\" + playerId;

        // If it is, then play it on the server.
        if (script.PleaseMayI(command))
        {
            // Activate it on the client first. That way it doesn't snap back and appear to look
            // like we're loading.
            ChoosePlayer();
            
            // Then commit to the server.
            gameState.SetCommand(command);
        }
        else
        {
            // Not allowed to choose right now? Snap back.
            UnchoosePlayer();
        }
    }

    private void TryUnchooseMe()
    {                
        // Current state.
        UnityGameState gameState = UI.Instance.GameState;

        // Is this a valid move?
        GameplayScreen script = UI.Instance.GameplayScreen;

        string command = "OPTIONAL_TRAINING_UNCHOOSE_PLAYER\\" + playerId;

        if (script.PleaseMayI(command))
        {
            // Same as above, unchoose us on the client first, then on the server.
            UnchoosePlayer();

            gameState.SetCommand(command);
        }
        else if (!chosen)
        {
            // If we haven't chosen anything, we can return home.
            UnchoosePlayer();
        }
    }
}
