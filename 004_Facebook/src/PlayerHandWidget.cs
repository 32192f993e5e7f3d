/*
 * Shows one player's police cards fanned along a circular arc and tweens the hand between a small
 * closed layout and a larger open one. SetInfo brings the card objects in line with a player row
 * from the game state: it keeps cards whose "index" is still in the hand, destroys the rest,
 * creates prefabs for new ones, lays them out and picks the highlight routine for the current game
 * phase. Each highlight routine builds request strings and asks the gameplay screen whether that
 * action is allowed. Initialize runs inside SetInfo, and the Open and card-query paths need it to
 * have run, because it fetches the sibling components and creates the card list. OnDisable resets
 * that state, so the next SetInfo builds it again. Card positions come from GetArcLength and
 * GetPositionOnCircle, and ResizeTransform fits this widget's rect around the cards once tweens
 * have settled.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;

[DisallowMultipleComponent]
public class PlayerHandWidget : MonoBehaviour
{
	/// <summary>
	/// Radius of the circle the closed hand's cards sit on; the three fields below are the matching
	/// spacing and the open-layout pair.
	/// </summary>
	[SerializeField] float closedRadius = 1000.0f;
	/// <summary>
	/// Arc distance between neighbouring cards in the closed layout, in the same units as the
	/// radius.
	/// </summary>
	[SerializeField] float closedPadding = 100.0f;
	[SerializeField] float openRadius = 1500.0f;
	[SerializeField] float openPadding = 200.0f;
	/// <summary>
	/// Used both as the card tween time in SetInfo and as the delay before ResizeTransform runs.
	/// </summary>
	[SerializeField] float addCardTweenDuration = 0.5f;
	[SerializeField] UnityEngine.GameObject policeCardPrefab = null;
	[SerializeField] UnityEngine.UI.Button openButton;
	[SerializeField] RectTransform layoutTransform = null;
	[SerializeField] protected DonutSpecialSkillWidget donutSkillWidget = null;
	/// <summary>
	/// Decides whether SetInfo, AddCard and ReturnCard use the open or the closed radius and
	/// padding.
	/// </summary>
	bool open = false;
	bool initialized = false;
	/// <summary>
	/// Unlike initialized, this is never reset, so positionTween.from keeps the first anchored
	/// position recorded, even across later disables.
	/// </summary>
	bool anchored = false;
	RectTransform rectTransform;
	RectTweenScale scaleTween;
	RectTweenPosition positionTween;
	TapDetector detector;
	/// <summary>
	/// Null until Initialize and again after OnDisable; entries can be destroyed Unity objects,
	/// which is why several loops test each card before use.
	/// </summary>
	List<PlayerPoliceCard> cards;
	Row cachedPlayerInfo;

	public Row PlayerInfo { get { return cachedPlayerInfo; } }
	public TapDetector Detector { get { return detector; } }
	public RectTransform RectTransform { get { return rectTransform; } }
	public bool IsOpen { get { return open; } }
	/// <summary>
	/// False before Initialize has fetched the scale tween.
	/// </summary>
	public bool IsTweening { get { return scaleTween ? scaleTween.enabled : false; } }

	/// <summary>
	/// Destroys every card object under the layout and forces the next SetInfo to run Initialize
	/// again, which also registers the donut rects with the detector again.
	/// </summary>
	void OnDisable ()
	{
		cachedPlayerInfo = null;
		cards = null;

		layoutTransform.DestroyChildObjects();

		initialized = false;
	}

	/// <summary>
	/// Needs Initialize to have run, since it reads scaleTween and iterates cards without a null
	/// check.
	/// </summary>
	public void Open (Transform toTransform)
	{
		donutSkillWidget.Open(scaleTween.duration);

		GetComponentInParent<AllPlayersWidget>().CloseAllHands();

		// Set after CloseAllHands, so the flag ends up true even if that call closes this hand as
		// well.
		open = true;

		openButton.gameObject.SetActive(false);
		scaleTween.Sample(1);

		// Converts the target's world position into this rect's local space and offsets it by the
		// current anchored position, giving an anchored position for the tween; for example, a
		// target 300 units right of the pivot with anchoredPosition (50, 0) gives (350, 0),
		// ignoring scale.
		var toPosition = (Vector2)rectTransform.InverseTransformPoint(toTransform.position) + rectTransform.anchoredPosition;

		positionTween.to = toPosition;

		positionTween.PlayForward();
		scaleTween.PlayForward();

		float angle = 0.0f;
		// Cards used for air support or an event stay where they are, but i and cards.Count still
		// count them, so they leave gaps in the arc.
		for(int i = 0; i < cards.Count; ++i)
		{
			var card = cards[i];
			if(!card.UsedForAirSupport && !card.UsedForEvent)
			{
				var arcLength = GetArcLength(openPadding, i, cards.Count);
				var position = GetPositionOnCircle(arcLength, openRadius, out angle);

				card.TweenToPosition(position, scaleTween.duration);
				card.TweenToAngle(Vector3.back * angle, scaleTween.duration);
			}
		}

		// The listener removes itself in OnOpenFinished, so the rect is resized once, after the
		// scale tween ends.
		scaleTween.onFinishedEvent.AddListener(OnOpenFinished);
	}

	/// <summary>
	/// When cards is null (never initialized, or disabled), only the open button and the flag are
	/// changed.
	/// </summary>
	public void Close ()
	{
		open = false;

		openButton.gameObject.SetActive(true);

		if(cards != null)
		{
			donutSkillWidget.Close(scaleTween.duration);

			scaleTween.PlayReverse();
			positionTween.PlayReverse();

			float angle = 0.0f;
			for(int i = 0; i < cards.Count; ++i)
			{
				var card = cards[i];

				if(!card.UsedForAirSupport && !card.UsedForEvent)
				{
					// Reparents while keeping world position, so a card moved elsewhere while open
					// animates back from where it is.
					card.RectTransform.SetParent(layoutTransform, true);

					var arcLength = GetArcLength(closedPadding, i, cards.Count);
					var position = GetPositionOnCircle(arcLength, closedRadius, out angle);

					card.TweenToPosition(position, scaleTween.duration);
					card.TweenToAngle(Vector3.back * angle, scaleTween.duration);
					// Restores the size the card has outside the open layout, alongside the move
					// back to the closed arc.
					card.TweenToWidthHeight(card.NonLayoutSize, scaleTween.duration);

					card.CloseDetailText(scaleTween.duration);
					card.ClosePlayButton(scaleTween.duration);
					
					card.RemoveEventListeners();
					card.ResetSiblingIndex();

					card.SetSelected(false);
				}
			}

			scaleTween.onFinishedEvent.AddListener(OnCloseFinished);
		}
	}

	/// <summary>
	/// Resets sibling order on every live card and closes only the selected ones; the list must
	/// exist, so this needs SetInfo to have run.
	/// </summary>
	public void CloseSelectedCard ()
	{
		foreach(var card in cards)
		{
			if(card)
			{
				card.ResetSiblingIndex();

				if(card.IsSelected)
				{
					card.CloseAsSelected();
				}
			}
		}
	}

	/// <summary>
	/// Can be called repeatedly for the same player to refresh the hand in place.
	/// </summary>
	public void SetInfo (GameState state, Row playerInfo)
	{
		Initialize();
		
		// A different player row throws away the old list and its objects, so every card in the
		// new hand is created fresh below.
		if(cachedPlayerInfo != playerInfo)
		{
			cards = new List<PlayerPoliceCard>();

			layoutTransform.DestroyChildObjects();
		}

		cachedPlayerInfo = playerInfo;

		var playerId = (string)cachedPlayerInfo.Get<Text>("playerID");
		var game = state.state["game"].First();

		detector.enabled = true;

		if(donutSkillWidget)
		{
			donutSkillWidget.Create(state, playerInfo);
		}

		var hand = (List<Row>)playerInfo.Get<Group<Row>>("hand");
		var skills = (List<Text>)playerInfo.Get<Group<Text>>("skills");

		// With the "organized" skill, cards whose index appears in the game's freshPoliceCards are
		// taken out of hand before syncing, so no card object is kept or made for them.
		if(skills.Contains("organized"))
		{
			var freshCards = (List<Row>)game.Get<Group<Row>>("freshPoliceCards");
			hand.RemoveAll(c => freshCards.FindIndex(fc => (int)fc.Get<Number>("index") == (int)c.Get<Number>("index")) >= 0);
		}

		var newCards = new List<Row>();
		var cardsToRemove = new List<PlayerPoliceCard>();

		// Splits existing cards by index: those still in the hand collect their new row in
		// newCards, the others are destroyed just below.
		foreach(var card in cards)
		{
			if(card)
			{
				var cardIndex = (int)card.CardInfo.Get<Number>("index");
				var handCard = hand.Find(r => cardIndex == (int)r.Get<Number>("index"));
				if(handCard != null)
				{
					newCards.Add(handCard);
				}
				else
				{
					cardsToRemove.Add(card);
				}
			}
		}

		foreach(var card in cardsToRemove)
		{
			Discard(card);
		}

		for(var j = 0; j < hand.Count; ++j)
		{
			var card = hand[j];
			var cardIndex = (int)card.Get<Number>("index");

			PlayerPoliceCard policeCard = null;

			// newCards holds the very row objects found in hand, so this test picks out the cards
			// that already have an object.
			if(newCards.Contains(card))
			{
				policeCard = cards.Find(c => {
					var index = (int)c.CardInfo.Get<Number>("index");
					return index == cardIndex;
				});
				policeCard.SetHandIndex(j);
				policeCard.SetPlayerId(playerId);
			}
			else
			{
				var go = Instantiate(policeCardPrefab);
				var rt = go.GetComponent<RectTransform>();
				// false keeps the prefab's local position, rotation and scale under the layout.
				rt.SetParent(layoutTransform, false);
				policeCard = go.GetComponent<PlayerPoliceCard>();

				cards.Add(policeCard);

				policeCard.SetInfo(card, j, playerId);
			}

			// Example: a three-card closed hand gets arc lengths -100, 0 and 100 for j = 0, 1, 2
			// with padding 100.
			if(!policeCard.UsedForAirSupport && !policeCard.UsedForEvent)
			{
				var padding = open ? openPadding : closedPadding;
				var radius = open ? openRadius : closedRadius;

				var arcLength = GetArcLength(padding, j, hand.Count);
				var angle = 0.0f;
				var position = GetPositionOnCircle(arcLength, radius, out angle);

				policeCard.TweenToAngle(Vector3.back * angle, addCardTweenDuration);
				policeCard.TweenToPosition(position, addCardTweenDuration);
			}

			detector.AddRectTransform(policeCard.RectTransform);
			detector.AddRectTransform(policeCard.PlayButtonRect);
		}

		// Investigate uses the bust-punks rules; the five air-support phases share one routine,
		// and any other phase turns every highlight off.
		var phase = (string)game.Get<Text>("phase");
		switch(phase)
		{
			case "action": 		RedoHighlightsForAction();		break;
			case "move":		RedoHighlightsForMove();		break;
			case "bustpunks":	RedoHighlightsForBustPunks();	break;
			case "emergency":	RedoHighlightsForEmergency();	break;
			case "investigate":	RedoHighlightsForInvestigate();	break;
			case "placePunksAirSupport":
			case "punksAirSupport":
			case "emergencyAirSupport":
			case "preventGasExplosionWithAirSupport":
			case "dedicatedOfficerAirSupport":
			{
				RedoHighlightsForAirSupport();
				break;
			}
			default: 
			{
				UndoAllHighlights();
				break;
			}
		}

		// Invoke calls ResizeTransform by name after the add tweens have had time to finish, so it
		// measures the cards' final layout.
		Invoke("ResizeTransform", addCardTweenDuration);
	}

	/// <summary>
	/// Works with a null list or an already destroyed card; it only removes and destroys what is
	/// present.
	/// </summary>
	public void Discard (PlayerPoliceCard card)
	{
		if(cards != null && cards.Contains(card))
		{
			cards.Remove(card);
		}

		if(card && card.gameObject)
		{
			Destroy(card.gameObject);
		}
	}

	public bool AddCard (PlayerPoliceCard card) { float output; return AddCard(card, out output); }
	/// <summary>
	/// Returns false and leaves addTime at 0 if the card is already in the list. Otherwise it lays
	/// out every live card again against the new count, and addTime reports the new card's return
	/// time.
	/// </summary>
	public bool AddCard (PlayerPoliceCard card, out float addTime)
	{
		addTime = 0.0f;
		
		if(!cards.Contains(card))
		{
			cards.Add(card);

			card.SetAdded(true);

			var padding = open ? openPadding : closedPadding;
			var radius = open ? openRadius : closedRadius;

			float angle = 0.0f;
			
			foreach(var c in cards)
			{
				if(c)
				{
					// Uses each card's own HandIndex rather than its list position, so order in
					// the list does not decide where a card lands.
					var arcLength = GetArcLength(padding, c.HandIndex, cards.Count);
					var position = GetPositionOnCircle(arcLength, radius, out angle);

					if(c == card)
					{
						addTime = c.ReturnToHand(layoutTransform, position, angle, c.AddTweenDuration);
					}
					else if(c != null)
					{
						c.ReturnToHand(layoutTransform, position, angle);
					}
				}
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Puts one card back on the current arc at its HandIndex without changing the list.
	/// </summary>
	public void ReturnCard (PlayerPoliceCard card)
	{
		var padding = open ? openPadding : closedPadding;
		var radius = open ? openRadius : closedRadius;

		float angle = 0.0f;
		var arcLength = GetArcLength(padding, card.HandIndex, cards.Count);
		var position = GetPositionOnCircle(arcLength, radius, out angle);

		card.ReturnToHand(layoutTransform, position, angle);
	}

	/// <summary>
	/// Does nothing until a player row has been set.
	/// </summary>
	public void OnTapOutsideRect ()
	{
		if(cachedPlayerInfo != null)
		{
			Close();
		}
	}

	public void RedoHighlightsForAction ()
	{
		var screen = UI.Instance.GameplayScreen;

		foreach(var card in cards)
		{
			var cardIndex = (int)card.CardInfo.Get<Number>("index");
			// Requests are a name and the card's index joined by a backslash; the screen's answer
			// alone decides the highlight.
			var playCardRequest = "PLAY_POLICE_CARD\\" + cardIndex;
			var shouldHighlight = screen.PleaseMayI(playCardRequest);
			
			card.SetHighlight(shouldHighlight);
		}
	}

	public void RedoHighlightsForMove ()
	{
		var screen = UI.Instance.GameplayScreen;

		foreach(var card in cards)
		{
			var cardIndex = (int)card.CardInfo.Get<Number>("index");
			var commitRequest = "COMMIT_FAST_RESPONSE\\" + cardIndex;
			var uncommitRequest = "UNCOMMIT_FAST_RESPONSE\\" + cardIndex;
			var playCardRequest = "PLAY_POLICE_CARD\\" + cardIndex;
			// Highlights when any of committing, uncommitting or playing the card is allowed.
			var shouldHighlight = screen.PleaseMayI(commitRequest) || screen.PleaseMayI(uncommitRequest) || screen.PleaseMayI(playCardRequest);
			
			card.SetHighlight(shouldHighlight);
		}
	}

	public void RedoHighlightsForEmergency ()
	{
		var state = UI.Instance.GameState;
		var screen = UI.Instance.GameplayScreen;

		var game = state.CurrentState.state["game"].First();
		// A missing group is treated as an empty list.
		var committedCards = (Value)game.Get<Group>("committedCards") != null ? (List<Row>)game.Get<Group<Row>>("committedCards") : new List<Row>();
		var committedTrafficCards = (Value)game.Get<Group>("committedRedirectTrafficCards") != null ? (List<Row>)game.Get<Group<Row>>("committedRedirectTrafficCards") : new List<Row>();

		foreach(var card in cards)
		{
			var skipCard = false;
			var cardIndex = (int)card.CardInfo.Get<Number>("index");

			foreach(var c in committedCards)
			{
				var committedIndex = (int)c.Get<Number>("index");

				if(cardIndex == committedIndex)
				{
					skipCard = true;
				}
			}

			foreach(var c in committedTrafficCards)
			{
				var committedIndex = (int)c.Get<Number>("index");

				if(cardIndex == committedIndex)
				{
					skipCard = true;
				}
			}

			// Cards already committed by index are never highlighted. The others light up if
			// assistance is allowed or redirecting traffic is allowed; the assistance request uses
			// the player ID and hand position, while the redirect request uses the card index.
			if(skipCard)
			{
				card.SetHighlight(false);
			}
			else
			{
				var raRequest = "REQUEST_ASSISTANCE_CARD\\" + (string)cachedPlayerInfo.Get<Text>("playerID") + "\\" + card.HandIndex;
				var crRequest = "COMMIT_REDIRECT_TRAFFIC\\" + (int)card.CardInfo.Get<Number>("index");
				
				if(screen.PleaseMayI(raRequest) || screen.PleaseMayI(crRequest)) 
				{
					card.SetHighlight(true);
				}
				else
				{
					card.SetHighlight(false);
				}
			}
		}
	}

	public void RedoHighlightsForBustPunks ()
	{
		var state = UI.Instance.GameState;
		var screen = UI.Instance.GameplayScreen;

		var game = state.CurrentState.state["game"].First();
		// Same rules as the emergency routine, but with only the committed-cards list and the
		// assistance request.
		var committedCards = (Value)game.Get<Group>("committedCards") != null ? (List<Row>)game.Get<Group<Row>>("committedCards") : new List<Row>();

		foreach(var card in cards)
		{
			var skipCard = false;
			var cardIndex = (int)card.CardInfo.Get<Number>("index");

			foreach(var c in committedCards)
			{
				var committedIndex = (int)c.Get<Number>("index");

				if(cardIndex == committedIndex)
				{
					skipCard = true;
				}
			}

			if(skipCard)
			{
				card.SetHighlight(false);
			}
			else
			{
				var raRequest = "REQUEST_ASSISTANCE_CARD\\" + (string)cachedPlayerInfo.Get<Text>("playerID") + "\\" + card.HandIndex;
				
				if(screen.PleaseMayI(raRequest)) 
				{
					card.SetHighlight(true);
				}
				else
				{
					card.SetHighlight(false);
				}
			}
		}
	}

	public void RedoHighlightsForInvestigate ()
	{
		RedoHighlightsForBustPunks();
	}

	/// <summary>
	/// Non-air-support cards and the card already selected in the air-support dialog stay unlit;
	/// any other air-support card lights up as soon as one of the five requests is allowed.
	/// </summary>
	public void RedoHighlightsForAirSupport ()
	{
		var screen = UI.Instance.GameplayScreen;
		var selectedIndex = screen.AirSupportDialogHandler.GetSelectedAirSupportCard();

		foreach(var card in cards)
		{
			var type = (string)card.CardInfo.Get<Text>("type");
			var cardIndex = (int)card.CardInfo.Get<Number>("index");

			if(type != "airsupport")
			{
				card.SetHighlight(false);
			}
			else if(type == "airsupport" && cardIndex != selectedIndex)
			{
				var requests = new string[] 
				{
					"DO_AIR_SUPPORT_PUNK_PLACEMENT_REROLL\\"	+ cardIndex + "\\1",
					"AIR_SUPPORT_BUST_PUNKS\\"					+ cardIndex,
					"AIR_SUPPORT_EMERGENCY\\"					+ cardIndex,
					"AIR_SUPPORT_STOP_EXPLOSION\\"				+ cardIndex,
					"AIR_SUPPORT_REROLL_DEDICATED_OFFICER\\"	+ cardIndex
				};

				var highlight = false;
				foreach(var request in requests)
				{
					if(screen.PleaseMayI(request))
					{
						highlight = true;
						card.SetHighlight(true);
						break;
					}
				}

				if(!highlight)
				{
					card.SetHighlight(false);
				}
			}
			else if(type == "airsupport" && cardIndex == selectedIndex)
			{
				card.SetHighlight(false);
			}
		}
	}

	/// <summary>
	/// Highlights each card whose car-theft request, keyed by card index, is allowed.
	/// </summary>
	public void RedoHighlightsForCarTheft ()
	{
		var screen = UI.Instance.GameplayScreen;

		foreach(var card in cards)
		{
			var cardIndex = (int)card.CardInfo.Get<Number>("index");
			var playCardRequest = "HANDLE_CAR_THEFT\\" + cardIndex;
			var shouldHighlight = screen.PleaseMayI(playCardRequest);

			if(shouldHighlight)
			{
				card.SetHighlight(true);
			}
			else
			{
				card.SetHighlight(false);
			}
		}
	}

	/// <summary>
	/// Also disables the tap detector; the next SetInfo enables it again.
	/// </summary>
	public void RedoHighlightsForDiscard ()
	{
		foreach(var card in cards)
		{
			var cardIndex = (int)card.CardInfo.Get<Number>("index");
			var discardRequest = "DISCARD_FROM_HAND\\" + cardIndex;
			var screen = UI.Instance.GameplayScreen;
			var shouldHighlight = screen.PleaseMayI(discardRequest);
			
			card.SetHighlight(shouldHighlight);
		}

		if(detector)
		{
			detector.enabled = false;
		}
	}

	public void UndoAllHighlights ()
	{
		foreach(var card in cards)
		{
			card.SetHighlight(false);
		}
	}

	/// <summary>
	/// Returns the position of the first live card with that index in parent's local space, or
	/// Vector2.zero if none matches, which looks the same as a card at the origin.
	/// </summary>
	public Vector2 GetCardPosition (int cardIndex, RectTransform parent)
	{
		foreach(var card in cards)
		{
			if(card != null && card.CardInfo != null)
			{
				var index = (int)card.CardInfo.Get<Number>("index");
				if(index == cardIndex)
				{
					var cardTransform = card.RectTransform;
					return cardTransform.GetLocalPointInRectangle(parent);
				}
			}
		}

		return Vector2.zero;
	}

	/// <summary>
	/// False when the list has not been created.
	/// </summary>
	public bool HasCard (int index)
	{
		if(cards != null)
		{
			foreach(var card in cards)
			{
				var cardIndex = (int)card.CardInfo.Get<Number>("index");

				if(index == cardIndex)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Returns null when no live card has that index.
	/// </summary>
	public PlayerPoliceCard GetPoliceCard (int index)
	{
		foreach(var card in cards)
		{
			if(card)
			{
				var cardIndex = (int)card.CardInfo.Get<Number>("index");

				if(cardIndex == index)
				{
					return card;
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Returns the card's right edge in world space, or the widget's own position when there are no
	/// cards or none is in hand.
	/// </summary>
	public Vector2 GetRightmostWorldCorner ()
	{
		if(cards != null && cards.Count > 0)
		{
			Vector3[] corners = new Vector3[4];

			PlayerPoliceCard rightCard = null;

			// Scans from the end of the list, so the last card still in hand wins, whatever its
			// arc position.
			for(int i = cards.Count - 1; i >= 0; --i)
			{
				if(cards[i] != null && cards[i].IsInHand)
				{
					rightCard = cards[i];
					break;
				}
			}

			if(rightCard != null)
			{
				rightCard.RectTransform.GetWorldCorners(corners);
			}
			else
			{
				return RectTransform.position;
			}

			// World corners come as bottom-left, top-left, top-right, bottom-right; taking the
			// larger x of the two right corners allows for the card's rotation.
			if(corners[2].x > corners[3].x)
			{
				return corners[2];
			}
			else
			{
				return corners[3];
			}
		}
		else
		{
			return RectTransform.position;
		}
	}

	/// <summary>
	/// Does nothing after the first call until OnDisable clears the flag. The widget's own
	/// GameObject must carry RectTweenScale, TapDetector and RectTweenPosition.
	/// </summary>
	void Initialize ()
	{
		if(initialized) return;

		rectTransform = GetComponent<RectTransform>();
		scaleTween = GetComponent<RectTweenScale>();
		detector = GetComponent<TapDetector>();
		positionTween = GetComponent<RectTweenPosition>();

		if(!anchored)
		{
			positionTween.from = rectTransform.anchoredPosition;
			anchored = true;
		}

		// Puts the scale tween at its start, the closed state.
		scaleTween.Sample(0);

		openButton.gameObject.SetActive(true);

		donutSkillWidget.SetParent(this);

		cards = new List<PlayerPoliceCard>();

		// Registers the donut and skill rects with the detector alongside the cards.
		detector.AddRectTransform(donutSkillWidget.DonutRect);
		detector.AddRectTransform(donutSkillWidget.DonutWidget.CommitRect);
		detector.AddRectTransform(donutSkillWidget.DonutWidget.UncommitRect);
		detector.AddRectTransform(donutSkillWidget.SkillRect);

		initialized = true;
	}

	/// <summary>
	/// Centres the cards on zero with equal spacing. For total 4 and length 100 the values are
	/// -150, -50, 50 and 150; a single card gets 0.
	/// </summary>
	float GetArcLength (float length, int index, int total)
	{
		return -((total-1) / 2.0f * length) + index * length;
	}

	/// <summary>
	/// Turns the arc length into degrees as a fraction of the circumference. For arc 100 and radius
	/// 1000 the angle is about 5.73°, x is r·sin(angle), about 99.8, and y is r·cos(angle) − r,
	/// about −5.0. The middle card sits at (0, 0) and the others drop down the circle; callers
	/// apply the angle as a negated z rotation.
	/// </summary>
	Vector2 GetPositionOnCircle (float arcLength, float radius, out float angle)
	{
		angle = arcLength * 360.0f  / (2.0f * Mathf.PI * radius);

		var a = radius * Mathf.Cos((angle - 90.0f) * Mathf.Deg2Rad);
		var b = radius * Mathf.Sin((angle + 90.0f) * Mathf.Deg2Rad) - radius;

		return new Vector2(a, b);
	}

	void ResizeTransform ()
	{
		// The rect starts at zero size at the origin, so the bounds always include the widget's
		// local origin, and an empty list sets width and height to 0.
		var rect = new Rect();
		Vector3[] corners = new Vector3[4];

		if(cards != null)
		{
			foreach(var card in cards)
			{
				if(card.UsedForAirSupport || card.UsedForEvent)
				{
					continue;
				}

				// Corners are in this widget's local space: 0 and 1 are the left edge, 2 and 3 the
				// right, 1 and 2 the top, 0 and 3 the bottom.
				card.RectTransform.GetLocalCornersInRectangle(corners, rectTransform);
				if(corners[0].x < rect.xMin) rect.xMin = corners[0].x;
				if(corners[1].x < rect.xMin) rect.xMin = corners[1].x;
				if(corners[2].x > rect.xMax) rect.xMax = corners[2].x;
				if(corners[3].x > rect.xMax) rect.xMax = corners[3].x;
				
				if(corners[0].y < rect.yMin) rect.yMin = corners[0].y;
				if(corners[1].y > rect.yMax) rect.yMax = corners[1].y;
				if(corners[2].y > rect.yMax) rect.yMax = corners[2].y;
				if(corners[3].y < rect.yMin) rect.yMin = corners[3].y;
			}

			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rect.width);
			rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rect.height);
		}
	}

	/// <summary>
	/// Builds a request list per phase (move, action, emergency) and returns true at the first
	/// allowed request; any other phase yields false. The emergency check uses the player ID and
	/// hand index.
	/// </summary>
	bool ShouldHighlightCard (Row card, int handIndex, string playerId, UnityGameState state, GameplayScreen screen)
	{
		var phase = (string)state.CurrentState.state["game"].First().Get<Text>("phase");
		var shouldHighlight = false;
		var index = (int)card.Get<Number>("index");
		string[] requestsToCheck = null;

		switch(phase)
		{
			case "move":
			{
				requestsToCheck = new string[] 
				{
					"COMMIT_FAST_RESPONSE\\" + index,
					"PLAY_POLICE_CARD\\" + index
				};
				break;
			}
			case "action":
			{
				requestsToCheck = new string[] 
				{
					"PLAY_POLICE_CARD\\" + index
				};
				break;
			}
			case "emergency":
			{
				requestsToCheck = new string[]
				{
					"UNCOMMIT_ASSISTANCE_CARD\\" + playerId + "\\" + handIndex
				};
				break;
			}
			default:
			{
				break;
			}
		}

		if(requestsToCheck != null)
		{
			foreach(var r in requestsToCheck)
			{
				if(screen.PleaseMayI(r))
				{
					shouldHighlight = true;
					break;
				}
			}
		}

		return shouldHighlight;
	}

	void OnOpenFinished ()
	{
		// Removes itself so that the next Open or Close does not trigger a second resize.
		scaleTween.onFinishedEvent.RemoveListener(OnOpenFinished);
		ResizeTransform();
	}

	void OnCloseFinished ()
	{
		scaleTween.onFinishedEvent.RemoveListener(OnCloseFinished);
		ResizeTransform();
	}
}
