using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The air-support dialog's slot for the one air-support card it may take. The card is handed to
/// the dialog, which attaches it here.
/// </summary>
public class AirSupportPoliceCardDropTarget : AbstractPoliceCardDropTarget {

  private PlayerPoliceCard cachedCard = null;

  public RectTransform RectTransform { get { return transform as RectTransform; } }

  /// <summary>
  /// A card is taken only while the slot is empty.
  /// </summary>
  public override bool OnDragDrop(PointerEventData eventData) {
    return cachedCard == null;
  }

  public override void DropCard(PlayerPoliceCard card) {
    cachedCard = card;
    GetComponentInParent<AbstractAirSupportDialog>().OnCardDropped(card);
  }

  /// <summary>
  /// The card's "index", or -1 while the slot is empty.
  /// </summary>
  public int GetCachedCardIndex() {
    return cachedCard ? (int)(float)cachedCard.CardInfo.Get<Number>("index") : -1;
  }

  /// <summary>
  /// Forgets the card without giving it back, for a dialog that gives it back itself.
  /// </summary>
  public void NullifyCard() {
    cachedCard = null;
  }

  /// <summary>
  /// Gives the card back through the dialog.
  /// </summary>
  public void RemoveCard() {
    PlayerPoliceCard card = cachedCard;
    cachedCard = null;
    if (card) {
      GetComponentInParent<AbstractAirSupportDialog>().OnCardRemoved(card);
    }
  }
}
