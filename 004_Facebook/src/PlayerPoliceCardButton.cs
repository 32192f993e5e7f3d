/*
 * Shows and hides a card's play button with a pair of position and scale tweens, and passes clicks
 * to the owning card's TryPlay. SetParent must run before Open or Close, because that is where the
 * owner and both tweens are stored; the Graphic used for raycasts is fetched the first time it is
 * needed.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerPoliceCardButton : MonoBehaviour {
  [SerializeField]
  private Text buttonText = null;

  private RectTweenPosition positionTween = null;
  private RectTweenScale scaleTween = null;
  private PlayerPoliceCard parentCard = null;
  private Graphic raycastTarget = null;

  public void SetParent(PlayerPoliceCard parent) {
    parentCard = parent;
    positionTween = GetComponent<RectTweenPosition>();
    scaleTween = GetComponent<RectTweenScale>();
  }

  public void SetRaycastTarget(bool state) {
    raycastTarget = raycastTarget ?? GetComponent<Graphic>();
    raycastTarget.raycastTarget = state;
  }

  public void OnClick() {
    parentCard.TryPlay();
  }

  /// <summary>
  /// Open plays both tweens forward and Close plays them in reverse, each with the same duration.
  /// </summary>
  public void Open(float duration) {
    positionTween.duration = duration;
    positionTween.PlayForward();
    scaleTween.duration = duration;
    scaleTween.PlayForward();
  }

  public void Close(float duration) {
    positionTween.duration = duration;
    positionTween.PlayReverse();
    scaleTween.duration = duration;
    scaleTween.PlayReverse();
  }

  public void SetText(string text) {
    buttonText.text = text;
  }
}
