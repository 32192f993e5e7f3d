/*
 * Shows and hides a card's description with position and scale tweens that play forward to open
 * and in reverse to close. SetText must run first, because it is also where the tweens are
 * fetched.
 */
using UnityEngine;
using UnityEngine.UI;

public class PlayerPoliceCardText : MonoBehaviour {
  [SerializeField]
  private Text descriptionText = null;

  private RectTweenPosition positionTween = null;
  private RectTweenScale scaleTween = null;

  public void SetText(string text) {
    descriptionText.text = text;
    positionTween = GetComponent<RectTweenPosition>();
    scaleTween = GetComponent<RectTweenScale>();
  }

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
}
