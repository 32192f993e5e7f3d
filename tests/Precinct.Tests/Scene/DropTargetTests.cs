/*
 * Checks three drag-and-drop parts built from bare GameObjects, with their private fields set
 * through Set instead of a scene. The air-support slot holds one card and reports it to its
 * dialog. The investigate area takes drops only while its raycast target is on and takes back a
 * removed card. DraggableCloneWidget passes a drag against its allowed direction on to the scroll
 * list above it. The constructor resets the engine so objects from other tests are gone.
 */
using System.Collections.Generic;
using System.Reflection;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Precinct.Tests.Rules;
using UnityEngine;
using UnityEngine.UI;
using UnityEngineHost;
using Xunit;

namespace Precinct.Tests.Scene {
	/// <summary>An air-support dialog that only notes the card it is given and given back.</summary>
	public class NotingAirSupportDialog : AbstractAirSupportDialog {
		/// <summary>
		/// Keeps the dialog's callbacks in the order they came.
		/// </summary>
		public List<string> Noted = new List<string>();
		protected override void OnCreate(GameState state, int myTeam, int currentTeam, bool online) { }
		protected override void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online) { }
		public override void OnCardDropped(PlayerPoliceCard card) { Noted.Add("dropped " + card.name); }
		public override void OnCardRemoved(PlayerPoliceCard card) { Noted.Add("removed " + card.name); }
	}

	/// <summary>A scroll view that counts the drags it is handed.</summary>
	public class CountingScrollRect : ScrollRect {
		/// <summary>
		/// The overrides don't call the base, so they only count and nothing scrolls.
		/// </summary>
		public int Begins, Drags;
		public override void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData) { Begins++; }
		public override void OnDrag(UnityEngine.EventSystems.PointerEventData eventData) { Drags++; }
	}

	public class DropTargetTests {
		public DropTargetTests() {
			Engine.Reset();
		}

		static void Set(object target, string field, object value) {
			// Walks up from the runtime type because GetField doesn't return private fields
			// declared on a base class; if no class declares the name, the target is left
			// unchanged.
			for(var t = target.GetType(); t != null; t = t.BaseType) {
				FieldInfo f = t.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
				if(f != null) { f.SetValue(target, value); return; }
			}
		}

		/// <summary>A hand's card holding police card 7 of the shipped game data.</summary>
		static PlayerPoliceCard Card() {
			var game = new OfflineGame();
			// Init is needed so the state holds the static game data the card's row comes from.
			game.Client.Init(OfflineGame.Config);
			// The row whose "index" is 7; the slot test expects that 7 as the selected card.
			Row info = game.Client.GetCurrentState().staticData.data["policeCards"].Where("index", 7).First();
			var card = new GameObject("Card 7", typeof(RectTransform)).AddComponent<PlayerPoliceCard>();
			Set(card, "cachedCardInfo", info);
			return card;
		}

		[Fact]
		public void AirSupportSlotTakesOneCardAndGivesItBack() {
			var dialog = new GameObject("Dialog", typeof(RectTransform)).AddComponent<NotingAirSupportDialog>();
			var slot = new GameObject("Slot", typeof(RectTransform)).AddComponent<AirSupportPoliceCardDropTarget>();
			slot.transform.SetParent(dialog.transform, false);
			// The slot is both a child of the dialog and its dropTarget, so each can reach the
			// other.
			Set(dialog, "dropTarget", slot);
			PlayerPoliceCard card = Card();

			// OnDragDrop tells whether the slot takes a drop: yes while empty, no once a card sits
			// there, yes again after removal.
			Assert.True(slot.OnDragDrop(null));
			slot.DropCard(card);
			Assert.Equal(7, dialog.SelectedCard);
			Assert.False(slot.OnDragDrop(null));

			slot.RemoveCard();
			// -1 stands for no card selected.
			Assert.Equal(-1, dialog.SelectedCard);
			Assert.True(slot.OnDragDrop(null));
			Assert.Equal(new[] { "dropped Card 7", "removed Card 7" }, dialog.Noted);
		}

		[Fact]
		public void EventAreaTakesCardsOnlyWhileSwitchedOnAndLetsOneGo() {
			var area = new GameObject("Area", typeof(RectTransform), typeof(Image)).AddComponent<InvestigatePoliceCardDropTarget>();
			var content = new GameObject("Content", typeof(RectTransform)).transform;
			content.SetParent(area.transform, false);
			Set(area, "raycastTarget", area.GetComponent<Image>());
			Set(area, "contentTransform", content);
			PlayerPoliceCard card = Card();
			card.transform.SetParent(content, false);

			// With the raycast target off, drops are refused even though the area is otherwise set
			// up.
			area.SetRaycastTargetActive(false);
			Assert.False(area.OnDragDrop(null));
			area.SetRaycastTargetActive(true);
			Assert.True(area.OnDragDrop(null));

			area.RemoveCard(card);
			Assert.Equal(0, content.childCount);
			// A removed card leaves the content list and is parented to the area itself.
			Assert.Same(area.transform, card.transform.parent);
		}

		[Fact]
		public void DragAcrossTheCloneWidgetsDirectionScrollsItsList() {
			var scroll = new GameObject("List", typeof(RectTransform)).AddComponent<CountingScrollRect>();
			var widget = new GameObject("Officer", typeof(RectTransform)).AddComponent<DraggableCloneWidget>();
			widget.transform.SetParent(scroll.transform, false);
			Set(widget, "allowedDirection", DraggableCloneWidget.Direction.Horizontal);
			// Only vertical movement, against the widget's horizontal direction; no event system
			// is needed for the data.
			var drag = new UnityEngine.EventSystems.PointerEventData(null) { delta = new Vector2(0, 5) };

			widget.OnBeginDrag(drag);
			widget.OnDrag(drag);
			// Each of the begin and the drag reaches the scroll list exactly once.
			Assert.Equal(1, scroll.Begins);
			Assert.Equal(1, scroll.Drags);
		}
	}
}
