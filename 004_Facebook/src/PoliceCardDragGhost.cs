using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using HardCore.Blackboard;

// Used to move newly drawn assistance cards around.
public class PoliceCardDragGhost : DraggableWidget
{
    // We create the card image token programmatically, but we use serialized fields to
    // bind to any extra images that we want to change. In this case, we use a serialized
    // field for the icon information.
    [SerializeField]
    private Image cardImage;
    [SerializeField]
    private Image iconImage;

    // We need to reference the parent (draggable) card in case we want to point back to it.
    private ModalPoliceCard parentCard;

    // We cache a copy of our card's information in case we want to reference it later.
    private HardCore.Blackboard.Row cachedCard;
    private string cachedPlayerId;
    private int cachedHandIndex;

    // Since we want to drop an assistance card on the character's portrait, we need to disable our
    // raycast target so that the raycast can see through us to the portrait.
    private Graphic raycastTarget;

    /// <summary>
    /// Read by drop targets to know which card was dropped.
    /// </summary>
    public HardCore.Blackboard.Row CardInfo
    {
        get
        {
            return cachedCard;
        }
    }

    public ModalPoliceCard ParentCard
    {
        get
        {
            return parentCard;
        }
    }

    /// <summary>
    /// Position in the owner's hand captured at creation; it goes stale if the hand changes while
    /// dragging.
    /// </summary>
    public int HandIndex
    {
        get
        {
            return cachedHandIndex;
        }
    }

    public string PlayerId
    {
        get
        {
            return cachedPlayerId;
        }
    }

    // In lieu of Editor setup, create the underlying card information and graphics tokens
    // from Blackboard data.
    public void Create(Row cardInfo, string playerId, int handIndex, ModalPoliceCard parent)
    {
        // Allow dragging.
        AllowDrag(true);

        // Cached here because OnBeginDrag and OnEndDrag toggle it; Create must run before any drag
        // or those calls hit a null reference.
        raycastTarget = GetComponent<Graphic>();

        // Update the cached info.
        parentCard = parent;
        cachedCard = cardInfo;
        cachedPlayerId = playerId;
        cachedHandIndex = handIndex;

        // Get the card type and icon from Blackboard.
        string cardType = (string)cardInfo.Get<HardCore.Blackboard.Text>("type");
        // We have to cast this from a Float for some reason.
        string iconType = (string)cardInfo.Get<HardCore.Blackboard.Text>("icon");
        // The count is read as a Number and must go through float before the int cast; a
        // fractional value is truncated toward zero, so 2.9 becomes 2.
        int iconQuantity = (int)(float)cardInfo.Get<Number>("iconcount");

        // Get the sprite from the Sprite Manager, from the Card Type.
        cardImage.sprite = UI.Instance.Assets.GetPoliceCardInfo(cardType).sprite;
        // Get the sprite too.
        iconImage.sprite = UI.Instance.Assets.GetPoliceCardIconSprite(iconType, iconQuantity);
    }

    // Include all inherited methods. We need to disable our raycast so that we can
    // hit the target underneath us because we are partially transparent.
    public override void OnBeginDrag(PointerEventData eventData)
    {
        base.OnBeginDrag(eventData);

        // Disable raycast.
        raycastTarget.raycastTarget = false;
    }

    public override void OnDrag(PointerEventData eventData)
    {
        base.OnDrag(eventData);
    }

    // Overridden drag-end out of convenience.
    public override void OnEndDrag(PointerEventData eventData)
    {
        // The base drag end runs before raycasting is restored, and the event's raycast result is
        // read afterwards, so the ghost itself is never the reported hit.
        base.OnEndDrag(eventData);

        // And reenable raycast.
        raycastTarget.raycastTarget = true;

        // We do simple snap-back if we don't hit an IDragDropTarget.
        IDragDropTarget dropTarget = null;

        // Check if we hit a valid drop target.
        if (eventData.pointerCurrentRaycast.gameObject)
        {
            // Only the topmost hit object is checked, so the drop target component must sit on the
            // object the raycast reports, not on a parent.
            dropTarget = eventData.pointerCurrentRaycast.gameObject.GetComponent<IDragDropTarget>();
        }

        if (dropTarget != null)
        {
            // Party Zone?
            MainDialogDropArea dialogDrop = dropTarget as MainDialogDropArea;
            // Each target type is tried in turn, and a target only acts when its own OnDragDrop
            // accepts the drop; a rejected drop falls through to destruction like a miss.
            if (dialogDrop && dialogDrop.OnDragDrop(eventData))
            {
                dialogDrop.TryAddCard(this);
            }
            
            MainDialogPoliceCard dialogPolice = dropTarget as MainDialogPoliceCard;
            if (dialogPolice && dialogPolice.OnDragDrop(eventData))
            {
                dialogPolice.RouteAddCardToParent(this);
            }
            
            MainDialogDonutCard dialogDonut = dropTarget as MainDialogDonutCard;
            if (dialogDonut && dialogDonut.OnDragDrop(eventData))
            {
                dialogDonut.RouteAddCardToParent(this);
            }
            
            MainDialogSwatCard dialogSwat = dropTarget as MainDialogSwatCard;
            if (dialogSwat && dialogSwat.OnDragDrop(eventData))
            {
                dialogSwat.RouteAddCardToParent(this);
            }
        
            // Air Support
            AirSupportDropArea dropArea = dropTarget as AirSupportDropArea;
            if (dropArea && dropArea.OnDragDrop(eventData))
            {
                dropArea.DropCard(this);
            }
            
            // Discarding
            DiscardDropArea discardArea = dropTarget as DiscardDropArea;
            if (discardArea && discardArea.OnDragDrop(eventData))
            {
                discardArea.DiscardCard(this);
            }
        }

        // The ghost is done; remove it.
        Destroy(gameObject);
    }
}
