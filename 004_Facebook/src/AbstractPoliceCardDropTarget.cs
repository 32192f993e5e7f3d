using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Where a police card dragged out of a hand may be dropped. The card asks OnDragDrop first and
/// then hands itself over with DropCard.
/// </summary>
public abstract class AbstractPoliceCardDropTarget : MonoBehaviour, IDragDropTarget {

  public abstract bool OnDragDrop(PointerEventData eventData);

  public abstract void DropCard(PlayerPoliceCard card);
}
