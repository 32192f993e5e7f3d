/*
 * Base for drop targets that place cards into a layout under contentTransform. ForceLayoutRebuild
 * refreshes that layout immediately, and a card calls it after attaching itself. The Add methods
 * pass the request to the nearest parent AbstractMainDialog and do nothing when there is none.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public abstract class ThreeModeDropTarget : AbstractPoliceCardDropTarget {
 
  [SerializeField]
  protected Graphic raycastTarget = null;
  [SerializeField]
  protected RectTransform contentTransform = null; 

  public RectTransform ContentTransform { get { return contentTransform; } }

  public void ForceLayoutRebuild() {
    LayoutRebuilder.ForceRebuildLayoutImmediate(contentTransform);
  }

  public void AddDonut() {
    AbstractMainDialog mainDialog = GetComponentInParent<AbstractMainDialog>();

    if (mainDialog) {
      mainDialog.AddDonut();
    }
  }

  public void AddSwat() {
    AbstractMainDialog mainDialog = GetComponentInParent<AbstractMainDialog>();

    if (mainDialog) {
      mainDialog.AddSwat();
    }
  }

  public void AddOfficer() {
    AbstractMainDialog mainDialog = GetComponentInParent<AbstractMainDialog>();

    if (mainDialog) {
      mainDialog.AddOfficer();
    }
  }
}
