/*
 * Lets a police portrait be dragged between its home slot, the player character slots and other
 * portraits, turning each drop into UNCHOOSE_POLICE and CHOOSE_POLICE commands. DraggableWidget
 * moves the widget; OnDragBegin lifts it onto the gameplay screen and OnDragEnd reads the UI
 * raycast under the pointer to pick a case. Each command is first cleared with
 * GameplayScreen.PleaseMayI and then passed to UnityGameState.SetCommand, while selectedWidget
 * records which character slot holds this portrait. Moves needing several commands run as
 * coroutines that issue them in separate frames.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

public class DraggablePlayerWidget : DraggableWidget, IDragDropTarget
{

	/// <summary>
	/// Home slot the portrait returns to when it is unchosen or dropped where nothing handles it.
	/// </summary>
	[SerializeField]
	private SelectablePlayerDragTarget parent;

	[SerializeField]
	private string policeId = string.Empty;

	/// <summary>
	/// Character slot holding this portrait, or null while it is at home; its Index + 1 names the
	/// player in commands, so Index 0 is player1.
	/// </summary>
	private SelectedCharacterWidget selectedWidget;

	private RectTweenPosition positionTween;

	private Image hitTarget;

	/// <summary>
	/// Shared by all instances and found lazily; Unity's overloaded null check makes the getter
	/// look the screen up again once the cached one is destroyed.
	/// </summary>
	private static RectTransform parentTransform;

	private static RectTransform ParentTransform
	{
		get
		{
			if (!parentTransform)
			{
				parentTransform = FindObjectOfType<GameplayScreen>().GetComponent<RectTransform>();
			}

			return parentTransform;
		}
	}

	public string PoliceId
	{
		get
		{
			return policeId;
		}
	}

	public SelectablePlayerDragTarget Parent
	{
		get
		{
			return parent;
		}
	}

	/// <summary>
	/// Text after the first space, so "A B" gives "B"; with no space IndexOf returns -1 and the
	/// whole id is kept.
	/// </summary>
	private string PoliceIdLastName
	{
		get
		{
			return policeId.Substring(policeId.IndexOf(" ") + 1);
		}
	}

	protected override void Start()
	{
		base.Start();
		onDragBeginExt = OnDragBegin;
		onDragEndExt = OnDragEnd;
		positionTween = GetComponent<RectTweenPosition>();
		// An added tween starts disabled, so it moves nothing until enabled.
		if (!positionTween)
		{
			positionTween = gameObject.AddComponent<RectTweenPosition>();
			positionTween.enabled = false;
		}

		hitTarget = GetComponent<Image>();
		LongPressButton longPress = GetComponent<LongPressButton>();
		if (longPress)
		{
			longPress.onLongPress.AddListener(OnLongPress);
		}
	}

	public void AssignSelectedWidget(SelectedCharacterWidget widget)
	{
		selectedWidget = widget;
	}

	public void ReturnToParent()
	{
		if (!rectTransform)
		{
			rectTransform = GetComponent<RectTransform>();
		}

		rectTransform.SetParent(parent.transform);
		rectTransform.anchoredPosition = Vector2.zero;
	}

	public bool OnDragDrop(PointerEventData eventData)
	{
		return false;
	}

	/// <summary>
	/// Opens the character card and blocks new drags, since DraggableWidget.OnBeginDrag does
	/// nothing while allowDrag is false.
	/// </summary>
	public void OnLongPress()
	{
		allowDrag = false;
		GetComponentInParent<ChoosePoliceScreen>().ShowCharacterCard(policeId);
	}

	public void OnLongPressReleased()
	{
		UI.Instance.GameplayScreen.ChoosePoliceScreen.HideCharacterCard();
	}

	/// <summary>
	/// Reparenting lets the portrait move anywhere on the gameplay screen, and turning off
	/// raycastTarget lets the drop raycast in OnDragEnd see what lies under the portrait rather
	/// than the portrait; OnDragEnd turns it back on.
	/// </summary>
	private void OnDragBegin(PointerEventData eventData)
	{
		rectTransform.SetParent(ParentTransform);
		hitTarget.raycastTarget = false;
	}

	private void OnDragEnd(PointerEventData eventData)
	{
		// pointerCurrentRaycast is the topmost UI object under the pointer at release; target is
		// null when that object has no IDragDropTarget.
		RaycastResult raycastResult = eventData.pointerCurrentRaycast;
		IDragDropTarget target = raycastResult.gameObject != null ? raycastResult.gameObject.GetComponent<IDragDropTarget>() : null;
		var state = UI.Instance.GameState;
		var gameplayScreen = GetComponentInParent<GameplayScreen>();

		bool handled = false;
		if (target != null)
		{
			var slot = (object)target as SelectablePlayerDragTarget;
			// Dropped back on its own home slot: unchoose whichever player holds it, so Index 1
			// sends UNCHOOSE_POLICE\player2, or player-1 when it was unassigned. If PleaseMayI
			// refuses, handled stays false and the fallback below still returns it home.
			if (slot != null && slot == parent)
			{
				int toUnchooseIndex = -1;
				if (selectedWidget != null)
					toUnchooseIndex = selectedWidget.Index;
				var command = "UNCHOOSE_POLICE\\player" + (toUnchooseIndex == -1 ? -1 : toUnchooseIndex + 1);
				UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"MayI: " + command);
				if (gameplayScreen.PleaseMayI(command)) {
					UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"Set: " + command);
					state.SetCommand(command);
					handled = true;
					parent.AssignDraggable(this);
					rectTransform.SetAsFirstSibling();

					PlayerSelectWidget grandparent = parent.GetComponentInParent<PlayerSelectWidget>();
					grandparent.TurnOffBlackoutObjects();
					if (selectedWidget != null)
						selectedWidget.Select(false);
					selectedWidget = null;
				}
			}
			else
			{
				SelectedCharacterWidget selected = (object)target as SelectedCharacterWidget;
				if (selected != null)
				{
					// Dropped on the slot already holding it: reattach only, with no command.
					if (selected.IsWidgetAssigned(this))
					{
						handled = true;
						selectedWidget = selected;
						selectedWidget.AssignDraggable(this);
					}
					else if (selected.OnDragDrop(eventData))
					{
						// Not yet chosen: a plain CHOOSE_POLICE for that slot's player, then
						// blackout objects are turned on for this police id.
						if (selectedWidget == null)
						{
							var command = "CHOOSE_POLICE\\player" + (selected.Index + 1) + "\\" + policeId;
							UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"MayI: " + command);
							if (gameplayScreen.PleaseMayI(command)) {
								UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"Set: " + command);
								state.SetCommand(command);
								handled = true;
								var grandparent = parent.GetComponentInParent<PlayerSelectWidget>();
								grandparent.TurnOnBlackoutObjects(policeId);
								selectedWidget = selected;
								selectedWidget.AssignDraggable(this);
							}
						}
						else
						{
							// Moving from one Character Portrait to another.
							handled = true;
							
							// handled is already true before the coroutine runs, so a refusal
							// inside it never reaches the fallback below.
							var fromCmd = "UNCHOOSE_POLICE\\player" + (selectedWidget.Index + 1);
							var toCmd = "CHOOSE_POLICE\\player" + (selected.Index + 1) + "\\" + policeId;
							
							base.StartCoroutine(UnchooseThenChooseCoroutine(state, gameplayScreen, selected, fromCmd, toCmd));
						}
					}
				}
				else
				{
					DraggablePlayerWidget player = (object)target as DraggablePlayerWidget;
					if (player != null)
					{
						// Both portraits chosen: free both players, then cross-choose. With this
						// one on player1 as id A and the other on player3 as id B, it sends
						// UNCHOOSE player1, UNCHOOSE player3, CHOOSE player3 A, CHOOSE player1 B.
						if (selectedWidget != null && player.selectedWidget != null)
						{
							// If two people are selected and I'm dragging any PoliceMan onto
							// any PoliceMan
							handled = true;
							var fromCmd = "UNCHOOSE_POLICE\\player" + (selectedWidget.Index + 1);
							var toCmd = "UNCHOOSE_POLICE\\player" + (player.selectedWidget.Index + 1);
							
							var fromCmd2 = "CHOOSE_POLICE\\player" + (player.selectedWidget.Index + 1) + "\\" + policeId;
							var toCmd2 = "CHOOSE_POLICE\\player" + (selectedWidget.Index + 1) + "\\" + player.policeId;
							base.StartCoroutine(SwapFromSelectedPlayersCoroutine(state, gameplayScreen, player, fromCmd, toCmd, fromCmd2, toCmd2));
						}
						else if (selectedWidget == null && player.selectedWidget != null)
						{
							// If the target is selected, and I'm not dragging it
							// onto anything selected, then take its place
							handled = true;
							// Only the target is chosen, so this portrait takes its player; if
							// neither or only this one is chosen, handled stays false and the
							// fallback runs.
							var fromCmd = "UNCHOOSE_POLICE\\player" + (player.selectedWidget.Index + 1);
							var toCmd = "CHOOSE_POLICE\\player" + (player.selectedWidget.Index + 1) + "\\" + policeId;
							base.StartCoroutine(SwapFromUnselectedPlayersCoroutine(state, gameplayScreen, player, fromCmd, toCmd));
						}
					}
				}
			}
		}

		// Fallback for drops on nothing or an unhandled target: unchoose if chosen, then go home.
		// The local selection is cleared even when PleaseMayI refuses the unchoose.
		if (!handled)
		{
			if (selectedWidget != null)
			{
				int toUnchooseIndex = selectedWidget.Index;
				var command = "UNCHOOSE_POLICE\\player" + (toUnchooseIndex == -1 ? -1 : toUnchooseIndex + 1);
				UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"MayI: " + command);
				if (gameplayScreen.PleaseMayI(command)) {
					UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"Set: " + command);
					state.SetCommand(command);
				}
				selectedWidget.Select(false);
				selectedWidget = null;
			}
			parent.AssignDraggable(this);
			rectTransform.SetAsFirstSibling();
			
			var grandparent = parent.GetComponentInParent<PlayerSelectWidget>();
			grandparent.TurnOffBlackoutObjects();
		}

		// Runs on every path, undoing OnDragBegin's raycast change.
		hitTarget.raycastTarget = true;
	}

	/// <summary>
	/// Unchoose, wait a frame, then choose the new slot. The choose is tried even if the unchoose
	/// was refused, and selectedWidget moves to target only when the choose is allowed.
	/// </summary>
	private IEnumerator UnchooseThenChooseCoroutine(UnityGameState state, GameplayScreen screen, SelectedCharacterWidget target, string unchooseCommand, string chooseCommand) {
		UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"MayI: " + unchooseCommand);
		if (screen.PleaseMayI(unchooseCommand)) {
			UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"Set: " + unchooseCommand);
			state.SetCommand(unchooseCommand);
			selectedWidget.Select(false);
			yield return new WaitForEndOfFrame();
		}
		UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"MayI: " + chooseCommand);
		if (screen.PleaseMayI(chooseCommand)) {
			UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"Set: " + chooseCommand);
			state.SetCommand(chooseCommand);
			selectedWidget = target;
			selectedWidget.AssignDraggable(this);
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Four-step swap with each command a frame apart and an extra frame before the choose steps.
	/// </summary>
	private IEnumerator SwapFromSelectedPlayersCoroutine(UnityGameState state, GameplayScreen screen, DraggablePlayerWidget other,  string unchooseMeCommand, string unchooseOtherCommand, string chooseMeCommand, string chooseOtherCommand) {
		// Cached because the first choose step overwrites selectedWidget, yet the other portrait
		// must then take this portrait's old slot.
		var myCachedWidget = selectedWidget;
		UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"MayI: " + unchooseMeCommand);
		if (screen.PleaseMayI(unchooseMeCommand)) {
			UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"Set: " + unchooseMeCommand);
			state.SetCommand(unchooseMeCommand);
			selectedWidget.Select(false);
			yield return new WaitForEndOfFrame();
		}
		UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"MayI: " + unchooseOtherCommand);
		if (screen.PleaseMayI(unchooseOtherCommand)) {
			UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"Set: " + unchooseOtherCommand);
			state.SetCommand(unchooseOtherCommand);
			other.selectedWidget.Select(false);
			yield return new WaitForEndOfFrame();
		}
		
		yield return new WaitForEndOfFrame();
		UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"MayI: " + chooseMeCommand);
		if (screen.PleaseMayI(chooseMeCommand)) {
			UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"Set: " + chooseMeCommand);
			state.SetCommand(chooseMeCommand);
			
			PlayerSelectWidget grandparent = parent.GetComponentInParent<PlayerSelectWidget>();
			grandparent.TurnOnBlackoutObjects(policeId);
			
			selectedWidget = other.selectedWidget;
			selectedWidget.AssignDraggable(this);
			yield return new WaitForEndOfFrame();
		}
		UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"MayI: " + chooseOtherCommand);
		if (screen.PleaseMayI(chooseOtherCommand)) {
			UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"Set: " + chooseOtherCommand);
			state.SetCommand(chooseOtherCommand);
			PlayerSelectWidget grandparent = other.parent.GetComponentInParent<PlayerSelectWidget>();
			grandparent.TurnOnBlackoutObjects(other.policeId);
			
			other.selectedWidget = myCachedWidget;
			other.selectedWidget.AssignDraggable(other);
			yield return new WaitForEndOfFrame();
		}
	}
	
	/// <summary>
	/// Puts this portrait in the other one's slot and sends the other back home, clearing its
	/// blackout objects and raising this one's.
	/// </summary>
	private IEnumerator SwapFromUnselectedPlayersCoroutine(UnityGameState state, GameplayScreen screen, DraggablePlayerWidget other, string unchooseCommand, string chooseCommand) {
		UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"MayI: " + unchooseCommand);
		if (screen.PleaseMayI(unchooseCommand)) {
			UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"Set: " + unchooseCommand);
			state.SetCommand(unchooseCommand);
			other.selectedWidget.Select(false);
			yield return new WaitForEndOfFrame();
		}
		UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"MayI: " + chooseCommand);
		if (screen.PleaseMayI(chooseCommand)) {
			UI.Instance.GameplayScreen.ChoosePoliceScreen.DebugLog(()=>"Set: " + chooseCommand);
			state.SetCommand(chooseCommand);
			other.parent.GetComponentInParent<PlayerSelectWidget>().TurnOffBlackoutObjects();
			PlayerSelectWidget grandparent = parent.GetComponentInParent<PlayerSelectWidget>();
			grandparent.TurnOnBlackoutObjects(policeId);
			
			selectedWidget = other.selectedWidget;
			selectedWidget.AssignDraggable(this);
			other.selectedWidget = null;
			other.parent.AssignDraggable(other);
			other.rectTransform.SetAsFirstSibling();
			yield return new WaitForEndOfFrame();
		}
	}
}
