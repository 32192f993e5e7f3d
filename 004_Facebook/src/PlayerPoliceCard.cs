/*
 * Drives one police card in the player's hand as a draggable UI widget: it shows the card's art
 * from a data row, enlarges into a detail view when clicked, and can be dragged onto drop targets
 * or sent back to the hand. Each move is done by starting position, rotation and size tweens from
 * the card's current values, and flags record where the card is: selected, attached to air
 * support, or attached to an event. Commands are built as a name, a backslash and the card's
 * index, and are sent or highlighted only when the gameplay screen's PleaseMayI returns true for
 * them. SetInfo must run before the card is clicked or dragged, because it fills the card row and
 * prepares the detail text and play button tweens.
 */
using System;
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

public class PlayerPoliceCard : DraggableWidget, IEquatable<int> {
  [SerializeField]
  private Vector2 nonLayoutSize = Vector2.one * 280.0f;
  [SerializeField]
  private Image portraitImage = null;
  [SerializeField]
  private Image iconImage = null;
  [SerializeField]
  private UnityEngine.UI.Text titleText = null;
  [SerializeField]
  private float scaleCorrectionDelta = 10.0f;
  [SerializeField]
  private float detailScale = 1.5f;
  [SerializeField]
  private float detailTweenDuration = 0.50f;
  [SerializeField]
  private float dragScale = 0.50f;
  [SerializeField]
  private float dragTweenDuration = 0.25f;
  [SerializeField]
  private float returnTweenDuration = 0.25f;
  [SerializeField]
  private float addTweenDuration = 0.50f;
  [SerializeField]
  private float useCardTweenDuration = 0.50f;
  [SerializeField]
  private float airSupportScale = 0.75f;
  [SerializeField]
  private GameObject highlight = null;
  [SerializeField]
  private Graphic raycastTarget = null;
  [SerializeField]
  private PlayerPoliceCardText detailText = null;
  [SerializeField]
  private PlayerPoliceCardButton playButton = null;
  [SerializeField]
  private LayoutElement layoutElement = null;
  [SerializeField]
  private Button button = null;
  [SerializeField]
  private GameObject reason = null;
  [SerializeField]
  private UnityEngine.UI.Text reasonText = null;

  private Row cachedCardInfo = null;
  /// <summary>
  /// The command the play button sends; TryOpenPlayButton sets it and TryPlay reads it.
  /// </summary>
  private string cachedCommand = null;
  private string cachedPlayerId = null;
  private RectTransform cachedParent = null;
  private RectTweenPosition positionTween = null;
  private RectTweenWidthHeight scaleTween = null;
  private RectTweenRotation rotationTween = null;
  /// <summary>
  /// The hand rotation and anchored position saved on selection, so that Deselect and
  /// CloseAsSelected can tween back to them.
  /// </summary>
  private Vector3 cachedEulerAngles = Vector3.zero;
  private Vector2 cachedPosition = Vector2.zero;
  /// <summary>
  /// The rotation and world position saved when a drag starts, so that OnDragEnd can return the
  /// card to where it was picked up.
  /// </summary>
  private Vector3 cachedDragAngles = Vector3.zero;
  private Vector2 cachedDragWorldPosition = Vector2.zero;
  private bool selected = false;
  private bool usedForAirSupport = false;
  private bool usedForEvent = false;
  /// <summary>
  /// Starts true; while false, Update keeps the button and dragging disabled and IsInHand is false.
  /// </summary>
  private bool addedToHand = true;
  private int cachedHandIndex = 0;

  private RectTweenPosition PositionTween {
    get {
      positionTween = positionTween ?? GetComponent<RectTweenPosition>();
      return positionTween;
    }
  }

  private RectTweenRotation RotationTween {
    get {
      rotationTween = rotationTween ?? GetComponent<RectTweenRotation>();
      return rotationTween;
    }
  }

  private RectTweenWidthHeight ScaleTween {
    get {
      scaleTween = scaleTween ?? GetComponent<RectTweenWidthHeight>();
      return scaleTween;
    }
  }

  public Row CardInfo { get { return cachedCardInfo; } }

  public string PlayerId { get { return cachedPlayerId; } }

  public RectTransform PlayButtonRect {
    get {
      return playButton ? playButton.GetComponent<RectTransform>() : null;
    }
  }

  public bool IsSelected { get { return selected; } }

  public bool UsedForAirSupport { get { return usedForAirSupport; } }

  public bool UsedForEvent { get { return usedForEvent; } }

  /// <summary>
  /// True only when the card is resting in the hand: not selected, dragged or attached anywhere, no
  /// position tween running, and added.
  /// </summary>
  public bool IsInHand {
    get {
      return !IsSelected
        && !IsDragging
        && !UsedForAirSupport
        && !UsedForEvent
        && !PositionTween.enabled
        && addedToHand;
    }
  }

  public int HandIndex { get { return cachedHandIndex; } }

  public float AddTweenDuration { get { return addTweenDuration; } }

  public Vector2 NonLayoutSize { get { return nonLayoutSize; } }

  protected override void Start() {
    base.Start();

    onDragBeginExt = OnDragBegin;
    onDragEndExt = OnDragEnd;

    AllowDrag(true);
  }

  private void Update() {
    // A card that is moving or not yet added can't be clicked or dragged; this is checked again
    // every frame.
    bool interactable = addedToHand && !PositionTween.enabled;
    button.interactable = interactable;
    AllowDrag(interactable);

    // This scale is used for adding/removing cards from the player's hand.
    if (RectTransform.localScale != Vector3.one) {
      // MoveTowards moves by at most delta times frame time, so from scale zero the distance of
      // about 1.73 takes about 0.17 s at a delta of 10.
      Vector3 scale = Vector3.MoveTowards(
        RectTransform.localScale,
        Vector3.one,
        scaleCorrectionDelta * Time.deltaTime);

      RectTransform.localScale = scale;
    }
  }

  /// <summary>
  /// Matches the card by the "index" field of its row, e.g. a row index of 3.0 equals 3; it returns
  /// false before SetInfo has run.
  /// </summary>
  public bool Equals(int i) {
    if (cachedCardInfo != null) {
      int index = (int)(float)cachedCardInfo.Get<Number>("index");
      return i == index;
    }

    return false;
  }

  public void SetInfo(Row cardInfo, int handIndex, string playerId) {
    cachedHandIndex = handIndex;
    cachedCardInfo = cardInfo;
    cachedPlayerId = playerId;

    // The type picks the portrait, title and description, while icon and iconcount pick the icon
    // sprite.
    string cardType = (string)cachedCardInfo.Get<HardCore.Blackboard.Text>("type");
    string icon = (string)cachedCardInfo.Get<HardCore.Blackboard.Text>("icon");
    int iconCount = (int)(float)cachedCardInfo.Get<Number>("iconcount");

    var info = UI.Instance.Assets.GetPoliceCardInfo(cardType);
    var iconSprite = UI.Instance.Assets.GetPoliceCardIconSprite(icon, iconCount);

    portraitImage.sprite = info.sprite;
    titleText.text = info.displayName;
    iconImage.sprite = iconSprite;
    // SetText and SetParent fetch the tweens of these children, so they must run before the Close
    // calls; a duration of zero hides both at once.
    detailText.SetText(info.description);
    detailText.Close(0.0f);
    playButton.SetParent(this);
    playButton.Close(0.0f);
  }

  public void SetReason(string reason) {
    if (!string.IsNullOrEmpty(reason)) {
      this.reason.SetActive(true);
      reasonText.text = reason;
    }
    else {
      this.reason.SetActive(false);
      reasonText.text = string.Empty;
    }
  }

  public void OnClick() {
    // A click that ends a drag must not also toggle selection.
    if (IsDragging) {
      return;
    }

    if (selected) {
      Deselect(detailTweenDuration);
    }
    else if (!usedForAirSupport && !usedForEvent) {
      // Selection only happens inside a PlayerHandWidget, which first closes whichever card was
      // already selected.
      PlayerHandWidget playerHand = GetComponentInParent<PlayerHandWidget>();

      if (playerHand != null) {
        playerHand.CloseSelectedCard();

        selected = true;
        cachedEulerAngles = RectTransform.localEulerAngles;
        cachedPosition = RectTransform.anchoredPosition;

        // Moving the card to the last sibling draws it above the other hand cards while it is
        // enlarged.
        RectTransform.SetAsLastSibling();
        // With the rotation cleared, the target's offset below is measured on unrotated axes; the
        // rotation is then restored so the rotation tween starts from the hand angle.
        RectTransform.eulerAngles = Vector3.zero;

        // The target's world position becomes an offset from the card's pivot, and adding the
        // current anchored position gives the anchored position that lands the card on the target.
        Vector2 localPosition = (Vector2)RectTransform.InverseTransformPoint(UI.Instance.SelectedPlayerCardTransform.position) + RectTransform.anchoredPosition;
        TweenToPosition(localPosition, detailTweenDuration);
        TweenToWidthHeight(nonLayoutSize * detailScale, detailTweenDuration);

        RectTransform.eulerAngles = cachedEulerAngles;
        TweenToAngle(Vector3.zero, detailTweenDuration);

        detailText.Open(detailTweenDuration);
        TryOpenPlayButton(detailTweenDuration);
      }
    }
  }

  public void SetSelected(bool state) {
    selected = state;
  }

  public void SetHandIndex(int handIndex) {
    cachedHandIndex = handIndex;
  }

  public void SetPlayerId(string id) {
    cachedPlayerId = id;
  }

  /// <summary>
  /// Does the same as Deselect but resets the sibling order at once instead of after the size
  /// tween.
  /// </summary>
  public void CloseAsSelected() {
    selected = false;

    TweenToPosition(cachedPosition, detailTweenDuration);
    TweenToAngle(cachedEulerAngles, detailTweenDuration);
    TweenToWidthHeight(nonLayoutSize, detailTweenDuration);

    RectTransform.SetSiblingIndex(cachedHandIndex);
    detailText.Close(detailTweenDuration);
    playButton.Close(detailTweenDuration);
  }

  public void SetHighlight(bool state) {
    if (highlight) {
      highlight.SetActive(state);
    }
  }

  /// <summary>
  /// Each tween starts from the current value, so calling these during a running tween carries on
  /// from wherever the card is.
  /// </summary>
  public void TweenToPosition(Vector2 position, float duration) {
    PositionTween.duration = duration;
    PositionTween.from = RectTransform.anchoredPosition;
    PositionTween.to = position;

    PositionTween.ResetAndPlay(true);
  }

  public void TweenToAngle(Vector3 angle, float duration) {
    RotationTween.duration = duration;
    RotationTween.from = RectTransform.localEulerAngles;
    RotationTween.to = angle;

    RotationTween.ResetAndPlay(true);
  }

  public void TweenToWidthHeight(Vector2 size, float duration) {
    ScaleTween.duration = duration;
    ScaleTween.from = RectTransform.rect.size;
    ScaleTween.to = size;

    ScaleTween.ResetAndPlay(true);
  }

  public void CloseDetailText(float duration) {
    detailText.Close(duration);
  }

  public void ClosePlayButton(float duration) {
    playButton.Close(duration);
  }

  public void TryPlay() {
    UnityGameState gameState = UI.Instance.GameState;
    GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

    // The cached command is sent only if it is still allowed; the card then shrinks back with the
    // longer use duration.
    if (gameplayScreen.PleaseMayI(cachedCommand)) {
      gameState.SetCommand(cachedCommand);
      Deselect(useCardTweenDuration);
    }
  }

  public void ResetSiblingIndex() {
    RectTransform.SetSiblingIndex(cachedHandIndex);
  }

  public void RemoveEventListeners() {
    // Removes a pending deselect callback so it can't reorder siblings after this point.
    ScaleTween.onFinishedEvent.RemoveListener(OnDeselectFinished);
  }
  
  public void AttachToAirSupport(RectTransform rectTransform) {
    selected = false;
    usedForAirSupport = true;

    // Reparenting keeps the world position, so the tween slides the card from where it was to the
    // new parent's anchor.
    RectTransform.SetParent(rectTransform, true);

    TweenToPosition(Vector2.zero, returnTweenDuration);
    TweenToWidthHeight(nonLayoutSize * airSupportScale, returnTweenDuration);
  }

  public void AttachToEvent(RectTransform rectTransform) {
    selected = false;
    usedForAirSupport = false;
    usedForEvent = true;

    // The parent's layout now sizes the card, and the card can be dragged only vertically.
    layoutElement.enabled = true;
    RectTransform.SetParent(rectTransform, true);
    allowedDirection = Direction.Vertical;

    // The size and angle snap is delayed a moment, presumably so the new parent is set up first;
    // the method is called by its name as a string, so renaming OnAttachToEvent would break this
    // call.
    Invoke("OnAttachToEvent", 0.01f);
  }

  public float ReturnToHand(
    RectTransform parent,
    Vector2 position,
    float angle)
  {
    return ReturnToHand(parent, position, angle, returnTweenDuration);
  }

  /// <summary>
  /// Returns the duration so that callers can wait for the move to finish.
  /// </summary>
  public float ReturnToHand(
    RectTransform parent,
    Vector2 position,
    float angle,
    float duration)
  {
    RectTransform.SetParent(parent, true);
    TweenToAngle(Vector3.back * angle, duration);
    TweenToPosition(position, duration);
    TweenToWidthHeight(nonLayoutSize, duration);
    ResetSiblingIndex();

    // Undoes the layout that AttachToEvent set up: centred anchors, an explicit base size and
    // dragging in both directions.
    if (usedForEvent) {
      usedForEvent = false;
      layoutElement.enabled = false;
      RectTransform.anchorMin = new Vector2(0.5f, 0.5f);
      RectTransform.anchorMax = new Vector2(0.5f, 0.5f);
      RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, nonLayoutSize.x);
      RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, nonLayoutSize.y);
      allowedDirection = Direction.Both;
    }

    return duration;
  }

  public void SetAdded(bool state) {
    addedToHand = state;
  }

  private void TryOpenPlayButton(float duration) {
    GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
    string cardType = (string)cachedCardInfo.Get<HardCore.Blackboard.Text>("type");

    // A fastresponse card offers Commit first, then Uncommit; if neither command is allowed, or a
    // normal card can't be played, the button stays closed.
    if (cardType == "fastresponse") {
      string commitFastResponseCommand = "COMMIT_FAST_RESPONSE\\" + (int)(float)cachedCardInfo.Get<Number>("index");
      string uncommitFastResponseCommand = "UNCOMMIT_FAST_RESPONSE\\" + (int)(float)cachedCardInfo.Get<Number>("index");

      if (gameplayScreen.PleaseMayI(commitFastResponseCommand)) {
        cachedCommand = commitFastResponseCommand;
        playButton.Open(duration);
        playButton.SetText("Commit");
      }
      else if (gameplayScreen.PleaseMayI(uncommitFastResponseCommand)) {
        cachedCommand = uncommitFastResponseCommand;
        playButton.Open(duration);
        playButton.SetText("Uncommit");
      }
    }
    else {
      string playCommand = "PLAY_POLICE_CARD\\" + (int)(float)cachedCardInfo.Get<Number>("index");

      if (gameplayScreen.PleaseMayI(playCommand)) {
        cachedCommand = playCommand;
        playButton.Open(duration);
        playButton.SetText("Use Card");
      }
    }
  }

  private void OnDragBegin(PointerEventData eventData) {
    // The card stops catching raycasts so that the pointer raycast at the end of the drag hits the
    // drop target below it instead.
    raycastTarget.raycastTarget = false;
    playButton.SetRaycastTarget(false);

    if (selected) {
      detailText.Close(dragTweenDuration);
      playButton.Close(dragTweenDuration);
    }

    cachedParent = RectTransform.parent as RectTransform;
    cachedDragAngles = RectTransform.localEulerAngles;
    cachedDragWorldPosition = RectTransform.position;

    // While dragged, the card is a child of the gameplay screen; OnDragReturnFinished moves it
    // back to its cached parent.
    RectTransform.SetParent(UI.Instance.GameplayScreen.transform, true);

    // A card in an event layout first leaves that layout and snaps to drag size, because its
    // layout size isn't the base size the tween expects.
    if (usedForEvent) {
      layoutElement.enabled = false;
      RectTransform.anchorMin = new Vector2(0.5f, 0.5f);
      RectTransform.anchorMax = new Vector2(0.5f, 0.5f);
      RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, nonLayoutSize.x);
      RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, nonLayoutSize.y);
      TweenToWidthHeight(nonLayoutSize * dragScale, 0.0f);
      TweenToAngle(Vector3.zero, 0.0f);
    }
    else {
      TweenToWidthHeight(nonLayoutSize * dragScale, dragTweenDuration);
      TweenToAngle(Vector3.zero, dragTweenDuration);
    }

    int index = (int)(float)CardInfo.Get<Number>("index");
    // This command is built from the player id and hand index, not the card index, e.g. player
    // "p1" at hand index 2 gives REQUEST_ASSISTANCE_CARD\p1\2.
    string requestCommand = "REQUEST_ASSISTANCE_CARD\\"
      + PlayerId
      + "\\"
      + HandIndex;

    string redirectTrafficCommand = "COMMIT_REDIRECT_TRAFFIC\\" + index;
    // Only the drop target that matches an allowed command is highlighted: the main dialog, the
    // air support dialog for air support cards, or the modal dialog otherwise.
    if (UI.Instance.GameplayScreen.PleaseMayI(requestCommand)
      || UI.Instance.GameplayScreen.PleaseMayI(redirectTrafficCommand))
    {
      UI.Instance.GameplayScreen.MainDialogHandler.ActivateMainDialogDropTarget();
    }
    else if ((Value)CardInfo.Get<HardCore.Blackboard.Text>("type") == (Value)"airsupport") {
      string bustCommand = "AIR_SUPPORT_BUST_PUNKS\\" + index;
      string rerollCommand = "AIR_SUPPORT_REROLL_DEDICATED_OFFICER\\" + index;
      string emergencyCommand = "AIR_SUPPORT_EMERGENCY\\" + index;
      string stopCommand = "AIR_SUPPORT_STOP_EXPLOSION\\" + index;
      string placementCommand = "DO_AIR_SUPPORT_PUNK_PLACEMENT_REROLL\\" + index + "\\1";

      if (UI.Instance.GameplayScreen.PleaseMayI(bustCommand)
        || UI.Instance.GameplayScreen.PleaseMayI(rerollCommand)
        || UI.Instance.GameplayScreen.PleaseMayI(emergencyCommand)
        || UI.Instance.GameplayScreen.PleaseMayI(stopCommand)
        || UI.Instance.GameplayScreen.PleaseMayI(placementCommand))
      {
        UI.Instance.GameplayScreen.AirSupportDialogHandler.ActivateDropHighlight();
      }
    }
    else {
      string handleCarTheft = "HANDLE_CAR_THEFT\\" + index;
      string discardCommand = "DISCARD_FROM_HAND\\" + index;

      if (UI.Instance.GameplayScreen.PleaseMayI(handleCarTheft)
        || UI.Instance.GameplayScreen.PleaseMayI(discardCommand))
      {
        UI.Instance.GameplayScreen.ModalDialogHandler.ActivateHighlight();
      }
    }
  }

  public override void OnDrag(PointerEventData eventData) {
    // While down is set, the card follows the pointer, which is projected onto its own plane with
    // no camera; otherwise the drag goes to parentScroll so the scroll view still scrolls.
    if (down) {
      Vector3 position = Vector3.zero;

      RectTransformUtility.ScreenPointToWorldPointInRectangle(
        RectTransform,
        eventData.position,
        null,
        out position);

      RectTransform.position = position;
    }
    else if (parentScroll) {
      parentScroll.OnDrag(eventData);
    }
  }

  private void OnDragEnd(PointerEventData eventData) {
    raycastTarget.raycastTarget = true;
    playButton.SetRaycastTarget(true);

    AbstractPoliceCardDropTarget dropTarget = null;

    if (eventData.pointerCurrentRaycast.gameObject != null) {
      dropTarget = eventData.pointerCurrentRaycast.gameObject.GetComponent<AbstractPoliceCardDropTarget>();
    }

    // The card is handed over only when a target under the pointer accepts the drop; otherwise it
    // goes back according to where it came from.
    if (dropTarget && dropTarget.OnDragDrop(eventData)) {
      dropTarget.DropCard(this);
    }
    else if (!usedForAirSupport && !usedForEvent) {
      Vector2 size = nonLayoutSize;

      // A selected card returns at detail size and reopens its detail text and play button.
      if (selected) {
        size *= detailScale;
        detailText.Open(returnTweenDuration);
        TryOpenPlayButton(returnTweenDuration);
      }

      // The reparent back to cachedParent waits until the position tween ends, so the return
      // position below is computed in the gameplay screen's space, which is the card's parent
      // during the drag.
      PositionTween.onFinishedEvent.AddListener(OnDragReturnFinished);
      TweenToWidthHeight(size, returnTweenDuration);
      TweenToAngle(cachedDragAngles, returnTweenDuration);

      Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(null, cachedDragWorldPosition);
      Vector2 position = Vector2.zero;

      RectTransformUtility.ScreenPointToLocalPointInRectangle(
        UI.Instance.GameplayScreen.RectTransform,
        screenPoint,
        null,
        out position);

      TweenToPosition(position, returnTweenDuration);
    }
    else if (usedForAirSupport) {
      usedForAirSupport = false;
      UI.Instance.GameplayScreen.AirSupportDialogHandler.RemoveAirSupportCard(this);
    }
    else if (usedForEvent) {
      usedForEvent = false;
      layoutElement.enabled = false;
      RectTransform.anchorMin = new Vector2(0.5f, 0.5f);
      RectTransform.anchorMax = new Vector2(0.5f, 0.5f);
      RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, nonLayoutSize.x);
      RectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, nonLayoutSize.y);
      allowedDirection = Direction.Both;
      UI.Instance.GameplayScreen.MainDialogHandler.RemoveMainDialogPoliceCard(this);
    }

    // All drop highlights are cleared whatever the outcome, since OnDragBegin may have turned on
    // any one of them.
    UI.Instance.GameplayScreen.MainDialogHandler.DeactivateMainDialogDropTarget();
    UI.Instance.GameplayScreen.AirSupportDialogHandler.DeactivateDropHighlight();
    UI.Instance.GameplayScreen.ModalDialogHandler.DeactivateHighlight();
  }

  private void Deselect(float duration) {
    selected = false;

    TweenToPosition(cachedPosition, duration);
    TweenToAngle(cachedEulerAngles, duration);
    TweenToWidthHeight(nonLayoutSize, duration);

    detailText.Close(duration);
    playButton.Close(duration);

    // The sibling order is reset only after the size tween ends, so the card stays on top while it
    // shrinks; OnDeselectFinished then removes itself.
    ScaleTween.onFinishedEvent.AddListener(OnDeselectFinished);
  }

  private void OnDeselectFinished() {
    ScaleTween.onFinishedEvent.RemoveListener(OnDeselectFinished);
    RectTransform.SetSiblingIndex(cachedHandIndex);
  }

  private void OnDragReturnFinished() {
    PositionTween.onFinishedEvent.RemoveListener(OnDragReturnFinished);
    RectTransform.SetParent(cachedParent, true);

    // A card still selected stays the last sibling so it keeps drawing on top.
    if (!selected) {
      RectTransform.SetSiblingIndex(cachedHandIndex);
    }
  }

  private void OnAttachToEvent() {
    // Zero-duration tweens snap the card to base size and no rotation, and the layout is then
    // rebuilt so the event layout takes it in at once.
    TweenToWidthHeight(nonLayoutSize, 0.0f);
    TweenToAngle(Vector3.zero, 0.0f);

    ThreeModeDropTarget threeModeDropTarget = GetComponentInParent<ThreeModeDropTarget>();

    if (threeModeDropTarget) {
      threeModeDropTarget.ForceLayoutRebuild();
    }
  }
}
