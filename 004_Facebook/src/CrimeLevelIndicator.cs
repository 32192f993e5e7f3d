/*
 * Switches a crime-level marker between a normal and an active child object, and can play a scale
 * highlight when it becomes active.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

public class CrimeLevelIndicator : MonoBehaviour
{
	[SerializeField]
	private GameObject normalObject;

	[SerializeField]
	private GameObject activeObject;

	private RectTweenScale scaleTween;

	public void SetAsNormal() {
		gameObject.SetActive(true);
		normalObject.SetActive(true);
		activeObject.SetActive(false);
	}

	public void SetAsActive(bool showHighlight) {
        // Caches the RectTweenScale on first use; it is expected to be on this object.
        scaleTween = 	scaleTween ?? GetComponent<RectTweenScale>();
		if (showHighlight) {
			scaleTween.ResetAndPlay (true);
		}
		gameObject.SetActive(true);
		normalObject.SetActive(false);
		activeObject.SetActive(true);
	}

    /// <summary>
    /// Reports the scale tween's enabled flag, which is used as the sign that the highlight is
    /// still running.
    /// </summary>
    public bool IsActivating {
        get {
            scaleTween = 	scaleTween ?? GetComponent<RectTweenScale>();
            return scaleTween.enabled;
        }
    }
}
