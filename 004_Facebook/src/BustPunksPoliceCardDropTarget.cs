using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The bust-punks dialog's area for committed police cards. It takes a card only while the dialog
/// has switched it on, which the dialog does when the rules would accept one.
/// </summary>
public class BustPunksPoliceCardDropTarget : ThreeModeDropTarget {

  public void SetRaycastTargetActive(bool active) {
    raycastTarget.raycastTarget = active;
  }

  public override bool OnDragDrop(PointerEventData eventData) {
    return raycastTarget.raycastTarget;
  }

  public override void DropCard(PlayerPoliceCard card) {
    GetComponentInParent<BustPunksDialog>().AddPoliceCard(card);
  }

  /// <summary>
  /// The card leaves the laid-out cards where it stands and the others close up; the dialog then
  /// sends it back to its hand.
  /// </summary>
  public void RemoveCard(PlayerPoliceCard card) {
    if (card.transform.parent == contentTransform) {
      card.transform.SetParent(transform, true);
    }
    ForceLayoutRebuild();
  }
}
