/*
 * Fires a UnityEvent on the frame a press begins, depending on whether the press falls inside or
 * outside a list of RectTransforms. Start picks a touch-based or a mouse-based check once, based
 * on the platform, and Update runs that check every frame. In InsideRect mode the event fires when
 * any rect contains the point. In OutsideRect mode it fires when none does, which includes the
 * case where the list is empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

// Needed for RectTransform param passing.
[RequireComponent(typeof(RectTransform))]
// Detects mouse/touch presses inside or outside a RectTransform.
public class TapDetector : MonoBehaviour
{
	[SerializeField]
	private List<RectTransform> m_rectTransforms;

	[SerializeField]
    private TapType m_tapType = TapType.OutsideRect;

	[SerializeField]
	private UnityEvent m_onTapDetected;

	public TapType tapType
    {
        get { return m_tapType; }
        set { m_tapType = value; }
    }

	public RectTransform[] rectTransforms
	{
		get
		{
			// Returns a new array, so changing it does not change the registered list.
			return m_rectTransforms.ToArray();
		}
	}

	public UnityEvent onTapDetected
	{
		get
		{
			return m_onTapDetected;
		}
	}

	// Standard delegate type.
	private delegate bool DetectTapDelegate();
	/// <summary>
	/// Chosen once in Start, which Unity runs before the first Update that calls it.
	/// </summary>
	private DetectTapDelegate detectTap;

	void Start()
	{
		// Deciding which detection method (mobile or standalone) to use.
		if (Application.isMobilePlatform)
		{
			detectTap = DetectMobileTap;
		}
		else
		{
			detectTap = DetectStandaloneTap;
		}
	}

	void Update()
	{
		if (detectTap())
		{
			onTapDetected.Invoke();
		}
	}

	// Registers additional RectTransforms. The TapDetector script, however, must
	// be attached to a gameObject with a RectTransform component!
	public void AddRectTransform(RectTransform rectTransform)
	{
		// Skips duplicates, so each rect is tested only once per tap.
		if (!m_rectTransforms.Contains(rectTransform))
		{
			m_rectTransforms.Add(rectTransform);
		}
	}

	// Legacy.
	public void RemoveRectTransform(RectTransform rectTransform)
	{
		if (m_rectTransforms.Contains(rectTransform))
		{
			m_rectTransforms.Remove(rectTransform);
		}
	}

	private bool DetectMobileTap()
	{
		// Checks each touch that began this frame. In outside mode the first such touch decides
		// the result on its own, while inside mode keeps checking later touches.
		foreach (Touch touch in Input.touches)
		{
			if (touch.phase == TouchPhase.Began)
			{
				if (tapType == TapType.InsideRect)
				{
					foreach (RectTransform rectTransform in m_rectTransforms)
					{
						if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, touch.position))
						{
							return true;
						}
					}
				}
				else {
					bool rectContainsTap = false;

					foreach (RectTransform rectTransform in m_rectTransforms)
					{
						if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, touch.position))
						{
							rectContainsTap = true;
							break;
						}
					}

					return !rectContainsTap;
				}
			}
		}

		return false;
	}

	private bool DetectStandaloneTap()
	{
		// Only the frame the primary mouse button goes down counts, so holding the button does not
		// fire the event again.
		if (Input.GetMouseButtonDown(0))
		{
			Vector3 tapPosition = Input.mousePosition;

			if (tapType == TapType.InsideRect)
			{
				foreach (RectTransform rectTransform in m_rectTransforms)
				{
					if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, tapPosition))
					{
						return true;
					}
				}
			}
			else {
				bool rectContainsTap = false;

				foreach (RectTransform rectTransform in m_rectTransforms)
				{
					if (RectTransformUtility.RectangleContainsScreenPoint(rectTransform, tapPosition))
					{
						rectContainsTap = true;
						break;
					}
				}

				return !rectContainsTap;
			}
		}

		return false;
	}

	public enum TapType
	{
		InsideRect,
		OutsideRect
	}
}
