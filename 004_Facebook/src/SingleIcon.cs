/*
 * Keeps a UI icon and a tail image on a canvas tracking a world object by projecting its position
 * into viewport space every frame. The icon's position comes from a separate physics object whose
 * SpringJoint2D is pulled toward the projected point plus an upward offset, so the icon can be
 * displaced from its target while the tail is stretched and rotated to bridge the gap. Init must
 * run before Update, because Update reads the icon, tail and physics object that only Init
 * creates. Selection, alternate and pulsing flags feed _UpdateLook, which picks sprites and arrow
 * colour, while the drag widgets start disabled until AllowDrag enables one.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SingleIcon : MonoBehaviour {
	
	public GameObject physicsPrefab;
	
	/// <summary>
	/// The Vector3 literal is narrowed to a Vector2 (z dropped); it lifts the spring anchor 0.09
	/// above the projected target, so the icon rests above the point its tail touches.
	/// </summary>
	private Vector2 tailOffset = new Vector3(0.0f, 0.09f);
	/// <summary>
	/// Same offset with a z component, used only for the physics object's starting position in
	/// Init.
	/// </summary>
	private Vector3 tailOffset3D = new Vector3(0.0f, 0.09f, 0.0f);
	
	
	private GameObject icon;
	private GameObject worldTarget;
	private GameObject tail;
	
	public GameObject tailPrefab;
	public GameObject iconPrefab;
	
	//Canvas for the icon
	private Transform canvasTransform;
	
	//physics game object
	private GameObject pgo;
	
	public Color colorGang;
	public Color colorPlayer;
	public Color colorMePlayer;
	public Color colorSelectable;
	public Color colorEmergency;
	public Color colorOfficer;
	public Color colorInvestigation;

	
	private Sprite unselectableIcon;
	private Sprite selectableIcon;
	private Sprite alternateIcon;
	private Sprite alternateDragIcon;
	private Sprite unselectableTail;
	private Sprite selectableTail;
	private Sprite alternateTail;
	private Color unselectableColor;
	
	private bool isAlternate = false;
	private bool isSelectable = false;
	
	private bool isDraggablePlayer = false;
	private bool big = false;
	private bool pulsing = false;
	
	private string location = null;
	
	/// <summary>
	/// Units per second for easing scale, so growing from 1 to 2 takes 0.2 seconds.
	/// </summary>
	private float SCALE_SPEED = 5.0f;
	
	/// <summary>
	/// Looked up by the arrow colour name given to SetTailSprite.
	/// </summary>
	private Dictionary<string, Color> palette;
	
	public delegate void ClickFunction();
	private ClickFunction clickFunction = null;
	
	private GameObject associatedArrow = null;
	
	private RepulsiveIconManager parent = null;

	private bool isDraggableOfficer = false;

	private float scale = 1.0f;
	/// <summary>
	/// Cached with lastIconPos so Update can skip the layout work when neither the physics object
	/// nor the target moved.
	/// </summary>
	private Vector2 lastViewportPoint = Vector2.zero;
	private Vector2 lastIconPos = Vector2.zero;

	/// <summary>
	/// Static, so it affects every SingleIcon; each instance applies it to its own arrow on its
	/// next Update.
	/// </summary>
	public static void SetArrowsShown(bool showArrows) {
		SingleIcon.showArrows = showArrows;
	}
	
	//If location is non-null, this icon is of a location
	public void RegisterLocation(string location) {
		this.location = location;
	}
	
	public string GetLocation() {
		return location;
	}
	
	private void Awake() {
		// Copies the inspector colours once, so later changes to the public colour fields do not
		// reach the palette.
		palette = new Dictionary<string, Color>();
		palette ["punk"] = colorGang;
		palette ["player"] = colorPlayer;
		palette ["mePlayer"] = colorMePlayer;
		palette ["selectable"] = colorSelectable;
		palette ["emergency"] = colorEmergency;
		palette ["officer"] = colorOfficer;
		palette ["investigation"] = colorInvestigation;
	}

	public GameObject GetWorldObject() {
		return worldTarget;
	}

	public void SetWorldObject(GameObject obj) {
		worldTarget = obj;
	}

	private void OnDestroy() {
		// Notifies the manager first, then destroys the three objects Init created; the arrow is
		// only hidden.
		parent.IconIsDead(this.gameObject);
		Destroy(icon);
		Destroy(tail);
		Destroy(pgo);
		if (associatedArrow!=null) {
			associatedArrow.SetActive(false);
		}
	}

	private static bool showArrows = false;

	void Update () {

		// associated objects
		if(associatedArrow!=null && associatedArrow.activeInHierarchy && !showArrows) {
			associatedArrow.SetActive(false);
		}
		else if(associatedArrow!=null && !associatedArrow.activeInHierarchy && showArrows) {
			associatedArrow.SetActive(true);
		}

		Vector2 viewportTarget = Camera.main.WorldToViewportPoint(worldTarget.transform.position);
		// x is rescaled by the aspect ratio relative to 4:3; at 16:9 the factor is about 1.333, so
		// a target at x=0.5 becomes about 0.667.
		viewportTarget.x *= (float)Screen.width/Screen.height/(4.0f/3.0f);
		RectTransform tailRT = tail.GetComponent<RectTransform>();
		RectTransform iconRT = icon.GetComponent<RectTransform>();

		// scaling
		if (pulsing) {
			scale = 1.5f + Mathf.Sin(Time.time * 4.0f) * 0.25f;
		} else if (big == false) {
			scale -= Time.deltaTime * SCALE_SPEED;
			if (scale < 1.0f) scale = 1.0f;
		} else {
			scale += Time.deltaTime * SCALE_SPEED;
			if (scale > 2.0f) scale = 2.0f;
		}
		iconRT.localScale = new Vector3(scale, scale, scale); // set any time - takes effect immediately

		// update connected anchor of anything that is attached to the icon
		pgo.GetComponent<SpringJoint2D>().connectedAnchor = (Vector2)viewportTarget + tailOffset;

		Vector2 localIconPosition = pgo.transform.position;
		// Exact equality, so any movement at all triggers a full relayout.
		if (localIconPosition == lastIconPos && viewportTarget == lastViewportPoint) {
			return;
		}
		lastIconPos = localIconPosition;
		lastViewportPoint = viewportTarget;
		
		// set position to physics object in viewport space
		iconRT.anchoredPosition = localIconPosition;
		iconRT.anchorMin = localIconPosition;
		iconRT.anchorMax = localIconPosition;
		
		// calculate position/rotation of tail
		tailRT.anchoredPosition = viewportTarget;
		tailRT.anchorMin = viewportTarget;
		tailRT.anchorMax = viewportTarget;
		Vector2 d = tailRT.position - iconRT.position;
		// 57.29578 converts radians to degrees; the extra 90 turns the tail, whose length runs
		// along its local y axis, to point along d.
		tailRT.rotation = Quaternion.Euler(0.0f, 0.0f, 90.0f + (Mathf.Atan2(d.y, d.x) * 57.29578f));
		if(debug_reverseTailVector && d.y<0.0f) {
			d = -d;
		}
		// Length is twice the gap scaled to a 384-pixel-high reference; with Screen.height 768 and
		// a gap of 30, maglen is 60/2 = 30, and anything above 80 is clamped.
		float maglen = d.magnitude;
		maglen *= 2.0f;
		maglen /= (Screen.height/384.0f);
		
		// set global size of tail
		d /= (Screen.height/384.0f);
		if (maglen > 80.0f) maglen = 80.0f;
		
		// The tail is 16 wide and maglen tall around its anchor, then shifted by half of d so it
		// sits between target and icon.
		tailRT.offsetMin = new Vector2(-8.0f, -maglen/2.0f);
		tailRT.offsetMin -= d/2.0f;
		tailRT.offsetMax = new Vector2(8.0f, maglen/2.0f);
		tailRT.offsetMax -= d/2.0f;

		// A single static record, overwritten by every icon on each relayout.
		debug_mostRecentTailData.anchorMin = viewportTarget;
		debug_mostRecentTailData.anchorMax = viewportTarget;
		debug_mostRecentTailData.length = maglen;
		debug_mostRecentTailData.rtDelta = d;
	}

	private static DEBUG_TailData debug_mostRecentTailData = new DEBUG_TailData();
	private static bool debug_reverseTailVector = false;
	
	// set up gameobjects, form layout
	// link to world object to move around
	public void Init(GameObject worldTarget, Transform rootParent, Sprite optionalSprite, RepulsiveIconManager parent) {
		
		// The parent is required later by OnDestroy.
		this.parent = parent;
		
		canvasTransform = rootParent.transform;
		this.worldTarget = worldTarget;
		
		// The tail goes first among the canvas children so it draws behind; the icon goes last so
		// it draws on top.
		tail = GameObject.Instantiate(tailPrefab);
		tail.transform.SetParent(canvasTransform, true);
		tail.SetActive(true);
		tail.transform.SetAsFirstSibling();
		
		icon = GameObject.Instantiate(iconPrefab);
		icon.transform.SetParent(canvasTransform, true);
		icon.transform.SetAsLastSibling();

		// Both drag widgets start disabled; AllowDrag enables one, chosen by the flag
		// SetDragParent sets.
		var oDrag = icon.GetComponentInChildren<DraggableOfficerWidget>();
		oDrag.enabled = false;

		var bDrag = icon.GetComponentInChildren<DraggableBobbleheadWidget>();
		bDrag.enabled = false;
		
		
		//Add the icon physics process
		pgo = GameObject.Instantiate(physicsPrefab);
		Vector3 screenPosition = Camera.main.WorldToViewportPoint(worldTarget.transform.position);
		// A random x jitter of at most 0.001 keeps icons created on the same target from starting
		// at exactly the same point.
		pgo.transform.position = screenPosition + tailOffset3D + Random.Range(-1.0f, 1.0f) * new Vector3(0.001f, 0.0f, 0.0f);
		// Anchoring at the start position means no spring pull until the first Update moves the
		// anchor.
		pgo.GetComponent<SpringJoint2D>().connectedAnchor = pgo.transform.position;
		pgo.transform.localScale = new Vector3(1, 1, 1);

		icon.transform.localScale = new Vector3(1, 1, 1);
		tail.transform.localScale  = new Vector3(1, 1, 1);

		if (optionalSprite != null) {
			SetIconSprite(optionalSprite, optionalSprite);
		}

		//Add basic click functionality
		icon.GetComponent<Button>().onClick.AddListener(Click);
		
		RectTransform iconRectTransform = icon.GetComponent<RectTransform>();
		// Gives the icon a 60 by 60 rect around its anchor point.
		iconRectTransform.offsetMin = new Vector2(-30,-30);
		iconRectTransform.offsetMax = new Vector2(30,30);
	}

	//By default, we can't tap the icon to interact, unless we usually drag it
	public void SetTapEqualsClick() {
		icon.GetComponentInChildren<InterceptClick>().SetTapEqualsClick(this.Click);
	}
	
	public void SetIconSprite(Sprite sprite, Sprite selectableSprite) {
		Image image = icon.GetComponent<Image>();
		image.sprite = sprite;

		// Cached for _UpdateLook; the image shows the unselectable sprite until the next flag
		// change.
		unselectableIcon = sprite;
		selectableIcon = selectableSprite;
	}
	
	public void SetUndercover(bool on) {
		icon.GetComponent<UndercoverIconManager>().SetUndercoverIcon(on);
	}
	
	public void SetTailSprite(Sprite sprite, Sprite selectableTail, string arrowColor) {
		Image image = tail.GetComponent<Image>();
		image.sprite = sprite;

		unselectableTail = sprite;
		this.selectableTail = selectableTail;

		//arrows
		if(associatedArrow!=null) {

			Color myColor = Color.white;
			
			// Unknown colour names fall back to white.
			if(palette.ContainsKey(arrowColor)) {
				myColor = palette[arrowColor];
			}
			
			// it can be one of several materials, but we know the first is right
			associatedArrow.GetComponent<Renderer> ().materials [0].color = myColor;
			
			unselectableColor = myColor;
		}
	}

	public void SetAlternateData(Sprite sprite, Sprite tail) {
		alternateIcon = sprite;
		alternateTail = tail;
	}

	public void SetAlternateDragData(Sprite sprite, Sprite tail) {
		// Shares alternateTail with SetAlternateData, so whichever is called last sets it.
		alternateDragIcon = sprite;
		alternateTail = tail;
	}

	public void SetNumberShown(string number) {
		icon.GetComponent<NumberHolder>().Show(number);
	}

	//allows parent to be anything
	public void SetDragParent(Transform go, bool isPlayer) {
		//Must enable the appropriate drag widget
		//drag occurs only on one canvas

		var oDrag = icon.GetComponentInChildren<DraggableOfficerWidget>();
		if (oDrag != null) {
			oDrag.dragParent = go;
		}
		
		var bDrag = icon.GetComponentInChildren<DraggableBobbleheadWidget>();
		if (bDrag != null) {
			bDrag.dragParent = go;
		}
		
		// false selects the bobblehead widget in AllowDrag, true selects the officer widget.
		isDraggableOfficer = !isPlayer;
	}
	
	//Set this, and you can change the name of the game object attached
	public void SetHeadName(string name) {
		icon.name = name;
	}
	
	private void Click() {
		if (clickFunction != null) {
			clickFunction.Invoke();

			// The click sound plays only when a click function is set, and after it runs.
			var acb = GetComponent<AudioClipButton>();
			if (acb != null) {
				acb.OnPointerClick (null);
			}
		}
	}
	
	public void SetClickFunction(ClickFunction fn) {
		clickFunction = fn;
	}
	
	private void SetQuantity(object param) {
		icon.BroadcastMessage("SetQuantity", param, SendMessageOptions.DontRequireReceiver);
	}

	
	//we ignore everything about drag stuff
	//icon is now DEAF
	public void IgnoreDragStuff(bool ignore) {

		// Ignoring also clears isDraggablePlayer, and the null handler stops taps from clicking.
		AllowDrag (!ignore);
		if (ignore) {
			icon.GetComponentInChildren<InterceptClick>().SetTapEqualsClick(null);
		} else {
			icon.GetComponentInChildren<InterceptClick>().SetTapEqualsClick(Click);
		}
	}
	
	public void Selectable(bool isSelectable) {
		this.isSelectable = isSelectable;

		// Unlike SelectablePolice, this also starts pulsing, which changes both scale and sprite
		// choice.
		pulsing = isSelectable;

		_UpdateLook ();
	}

	public void JustPulse(bool pulse) {
		// Does not call _UpdateLook, so sprites keep their current choice until another setter
		// runs, unlike SetPulsing.
		pulsing = pulse;
	}
	
	public void SelectablePolice(bool isSelectable) {
		this.isSelectable = isSelectable;

		var dragBH = icon.GetComponentInChildren<DraggableBobbleheadWidget> ();
		dragBH.SetShowMovementOnClick (isSelectable);

		_UpdateLook ();
	}

	public void SetAlternate(bool isAlternate) {
		this.isAlternate = isAlternate;
		_UpdateLook ();
	}
	
	private void _UpdateLook() {
		// Alternate wins over selectable, which wins over the default; the alternate drag sprite
		// needs both drag allowed and pulsing, and the alternate branch leaves the arrow colour
		// unchanged.
		if (isAlternate) {
			if (isDraggablePlayer && pulsing) {
				icon.GetComponent<Image>().sprite = alternateDragIcon;
				tail.GetComponent<Image>().sprite = alternateTail;
			} else {
				icon.GetComponent<Image>().sprite = alternateIcon;
				tail.GetComponent<Image>().sprite = alternateTail;
			}
		} else if (isSelectable == true) {
			icon.GetComponent<Image>().sprite = selectableIcon;
			tail.GetComponent<Image>().sprite = selectableTail;
			if(associatedArrow!=null) {
				associatedArrow.GetComponent<Renderer> ().materials [0].color = colorSelectable;
			}
		} else {
			icon.GetComponent<Image>().sprite = unselectableIcon;
			tail.GetComponent<Image>().sprite = unselectableTail;
			if(associatedArrow!=null) {
				associatedArrow.GetComponent<Renderer> ().materials [0].color = unselectableColor;
			}
		}
	}
	
	public void SetAssociatedArrow(GameObject obj) {
	}
	
	private void SetIndex(int index) {
		// Uses the default SendMessage options, so Unity logs an error if nothing under the icon
		// receives SetIndex.
		icon.BroadcastMessage("SetIndex", index);
	}
	
	public void AllowDrag(bool allowDrag) {
		// Only enabling touches a widget; passing false changes just isDraggablePlayer and the
		// broadcast.
		if (allowDrag) {
			if(isDraggableOfficer) {
			var dragWidget = icon.GetComponentInChildren<DraggableOfficerWidget>();
			dragWidget.SetCallbackEvents();
			dragWidget.enabled = allowDrag;
			} else {
				var dragBH = icon.GetComponentInChildren<DraggableBobbleheadWidget>();
				dragBH.SetCallbackEvents();
				dragBH.enabled = allowDrag;
			}
		}
		isDraggablePlayer = allowDrag;
		// Reaches the icon and its children, and no receiver is not an error.
		icon.BroadcastMessage("AllowDrag", allowDrag, SendMessageOptions.DontRequireReceiver);
	}
	
	public void SetBig(bool big) {
		// Has effect only while not pulsing.
		this.big = big;
	}
	
	public void SetPulsing (bool pulsing) {
		this.pulsing = pulsing;
		_UpdateLook ();
	}

	/// <summary>
	/// Snapshot of the most recent tail layout computed in Update.
	/// </summary>
	private class DEBUG_TailData {
		public Vector2 anchorMin;
		public Vector2 anchorMax;
		public float length;
		public Vector2 rtDelta;
	}
}
