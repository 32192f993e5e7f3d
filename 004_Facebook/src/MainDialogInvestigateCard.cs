/*
 * Animates one investigation card through focus, flip and outcome inside an
 * InvestigationDeckDialog. SetInfo must run first, because it caches the RectTransform and the
 * position and size tweens that the other methods use. Focus (or OnClick) moves the card to the
 * dialog's focus spot. When the size tween ends, Reveal flips the card to its reveal sprite, and
 * PostRevealAction then sends it to the destroy spot, back to the layout, or to the good-card
 * spot. Each step adds one listener to the size tween's finish event and removes it when called.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MainDialogInvestigateCard : MonoBehaviour
{
	[Space]
	[SerializeField]
	private Button button;

	[SerializeField]
	private GameObject highlight;

	[SerializeField]
	private Image cardImage;

	[Header("Audio IDs")]
	[SerializeField]
	private string flipCardId = string.Empty;

	[SerializeField]
	private string goodCardId = string.Empty;

	[SerializeField]
	private string badCardId = string.Empty;

	[SerializeField]
	private Vector2 layoutSize = Vector2.one * 200f;

	[SerializeField]
	private Vector2 focusSize = Vector2.one * 200f;

	[SerializeField]
	private float focusTweenDuration = 0.5f;

	[SerializeField]
	private float preFlipDelay = 0.5f;

	[SerializeField]
	private float postFlipDelay = 0.5f;

	[SerializeField]
	private float postRevealTweenDuration = 0.5f;

	/// <summary>
	/// Supplies target positions and takes the card back when it is finished; set in SetInfo.
	/// </summary>
	private InvestigationDeckDialog cachedParent;

	private Sprite revealSprite;

	private RectTweenWidthHeight widthHeightTween;

	private RectTweenPosition positionTween;

	private RectTweenScale scaleTween;

	private RectTransform rectTransform;

	private string cardTitle;

	/// <summary>
	/// When true, PostRevealAction removes the card whatever its title.
	/// </summary>
	private bool firstBadCard;

	/// <summary>
	/// Callback given to Focus. Whether it is null is passed to the dialog as a flag when the card
	/// finishes.
	/// </summary>
	private UnityAction cachedCallback;

	public RectTransform RectTransform
	{
		get
		{
			return this.rectTransform;
		}
	}

	public string CardTitle
	{
		get
		{
			return this.cardTitle;
		}
	}

	public void SetInfo(InvestigationDeckDialog parent, Sprite currentSprite, Sprite revealedSprite, string title)
	{
		this.rectTransform = base.GetComponent<RectTransform>();
		this.widthHeightTween = base.GetComponent<RectTweenWidthHeight>();
		this.positionTween = base.GetComponent<RectTweenPosition>();
		// Both tweens start disabled, so nothing plays until their from, to and duration values
		// are set and they are restarted.
		this.widthHeightTween.enabled = false;
		this.positionTween.enabled = false;
		this.cachedParent = parent;
		this.cardImage.sprite = currentSprite;
		this.revealSprite = revealedSprite;
		this.cardTitle = title;
	}

	/// <summary>
	/// Focuses with no callback, and blocks clicks so the card can't be started twice during the
	/// animation.
	/// </summary>
	public void OnClick()
	{
		this.Focus(null);
		this.Highlight(false);
		this.AllowInteraction(false);
	}

	public float Focus(UnityAction onCompleteCallback)
	{
		this.cachedCallback = onCompleteCallback;
		// worldPositionStays is true, so the card stays where it is on screen and the tween starts
		// from there.
		this.rectTransform.SetParent(this.cachedParent.transform, true);
		Vector2 focusedCardPosition = this.cachedParent.GetFocusedCardPosition(this.rectTransform);
		this.TweenToPosition(focusedCardPosition, this.focusTweenDuration);
		this.TweenToWidthHeight(this.focusSize, this.focusTweenDuration);
		// Reveal waits for the size tween, not the position tween; both use focusTweenDuration.
		this.widthHeightTween.onFinishedEvent.AddListener(new UnityAction(this.OnFocusFinished));
		return this.focusTweenDuration;
	}

	public float PostRevealAction()
	{
		// A first bad card shrinks to zero size at the destroy position and is then destroyed; the
		// title is not checked.
		if (this.firstBadCard)
		{
			Vector2 destroyCardPosition = this.cachedParent.GetDestroyCardPosition(this.rectTransform);
			this.TweenToPosition(destroyCardPosition, this.postRevealTweenDuration);
			this.TweenToWidthHeight(Vector2.zero, this.postRevealTweenDuration);
			this.widthHeightTween.onFinishedEvent.AddListener(new UnityAction(this.OnBadCardRemoveFinished));
			AudioController.Play(this.badCardId);
			return this.postRevealTweenDuration;
		}
		// A card titled "Nothing Yet" goes back to the layout at layoutSize instead of being
		// removed, and plays the bad-card sound.
		if (this.cardTitle == "Nothing Yet")
		{
			Vector2 returnCardToLayoutPosition = this.cachedParent.GetReturnCardToLayoutPosition(this.rectTransform);
			this.TweenToPosition(returnCardToLayoutPosition, this.postRevealTweenDuration);
			this.TweenToWidthHeight(this.layoutSize, this.postRevealTweenDuration);
			this.widthHeightTween.onFinishedEvent.AddListener(new UnityAction(this.OnReturnToLayoutFinished));
			AudioController.Play(this.badCardId);
		}
		else
		{
			Vector2 goodCardPosition = this.cachedParent.GetGoodCardPosition(this.rectTransform);
			this.TweenToPosition(goodCardPosition, this.postRevealTweenDuration);
			this.TweenToWidthHeight(this.layoutSize, this.postRevealTweenDuration);
			this.widthHeightTween.onFinishedEvent.AddListener(new UnityAction(this.OnGoodCardRemoveFinished));
			AudioController.Play(this.goodCardId);
		}
		// This is the duration just set on the size tween, which equals postRevealTweenDuration.
		return this.widthHeightTween.duration;
	}

	public void Highlight(bool state)
	{
		this.highlight.SetActive(state);
	}

	public void AllowInteraction(bool state)
	{
		this.button.interactable = state;
	}

	public void SetAsFirstBadCard(bool state)
	{
		this.firstBadCard = state;
	}

	public void TweenToPosition(Vector2 position, float duration)
	{
		// Each tween starts from the card's current anchored position.
		this.positionTween.from = this.rectTransform.anchoredPosition;
		this.positionTween.to = position;
		this.positionTween.duration = duration;
		this.positionTween.ResetAndPlay(true);
	}

	public void TweenToWidthHeight(Vector2 widthHeight, float duration)
	{
		this.widthHeightTween.from = this.rectTransform.rect.size;
		this.widthHeightTween.to = widthHeight;
		this.widthHeightTween.duration = duration;
		this.widthHeightTween.ResetAndPlay(true);
	}

	private void OnFocusFinished()
	{
		// A new delegate for the same method on the same instance is equal to the one added, so
		// this removes that listener.
		this.widthHeightTween.onFinishedEvent.RemoveListener(new UnityAction(this.OnFocusFinished));
		base.StartCoroutine(this.Reveal());
	}

	private void OnBadCardRemoveFinished()
	{
		this.widthHeightTween.onFinishedEvent.RemoveListener(new UnityAction(this.OnBadCardRemoveFinished));
		// The flag is true when Focus got no callback, as on the OnClick path.
		this.cachedParent.RemoveRevealedCard(this, this.cachedCallback == null);
		if (this.cachedCallback != null)
		{
			this.cachedCallback();
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	/// <summary>
	/// Unlike the two remove paths, a card returned to the layout is not destroyed.
	/// </summary>
	private void OnReturnToLayoutFinished()
	{
		this.widthHeightTween.onFinishedEvent.RemoveListener(new UnityAction(this.OnReturnToLayoutFinished));
		this.cachedParent.ReturnCardToLayout(this, this.cachedCallback == null);
		if (this.cachedCallback != null)
		{
			this.cachedCallback();
		}
	}

	private void OnGoodCardRemoveFinished()
	{
		// Good cards also mark new evidence on the evidence board.
		UI.Instance.GameplayScreen.EvidenceBoardWidget.HighlightNewEvidence(true);
		this.widthHeightTween.onFinishedEvent.RemoveListener(new UnityAction(this.OnGoodCardRemoveFinished));
		this.cachedParent.RemoveRevealedCard(this, this.cachedCallback == null);
		if (this.cachedCallback != null)
		{
			this.cachedCallback();
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private IEnumerator Reveal()
	{
		yield return new WaitForSeconds(this.preFlipDelay);
		// The flip is skipped when there is no reveal sprite or it is already showing; the delay
		// and PostRevealAction still run.
		if (this.cardImage.sprite != this.revealSprite && this.revealSprite != null)
		{
			// Fetched on the first reveal and reused afterwards.
			this.scaleTween = (this.scaleTween ?? base.GetComponent<RectTweenScale>());
			// Only X is scaled, so the card narrows to a line and widens again, like being turned
			// over.
			this.scaleTween.from.x = 1f;
			this.scaleTween.to.x = 0f;
			this.scaleTween.ResetAndPlay(true);
			AudioController.Play(this.flipCardId);
			// Waits one frame at a time until the scale tween component is no longer enabled.
			while (this.scaleTween.enabled)
			{
				yield return null;
			}
			// The sprite is swapped while the card has zero width, so the change can't be seen.
			this.cardImage.sprite = this.revealSprite;
			this.scaleTween.from.x = 0f;
			this.scaleTween.to.x = 1f;
			this.scaleTween.ResetAndPlay(true);
			while (this.scaleTween.enabled)
			{
				yield return null;
			}
		}
		yield return new WaitForSeconds(this.postFlipDelay);
		this.PostRevealAction();
		yield break;
	}
}
