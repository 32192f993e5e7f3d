/*
 * Fills a character card UI from rules-engine rows and the UI character-card assets, and animates
 * the card opening and closing. The skill, name, badge, rank, skill and signature displays are set
 * either from a player row (SetInfo) or directly from a police row (SetInfoFromPolice). Open and
 * Close drive the shared scale and position tweens in opposite directions. Close registers
 * OnCloseFinished on the scale tween so the object is deactivated once the reverse play ends, and
 * Open removes that listener so a reopened card is not hidden by a pending close.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;
using HardCore.Blackboard;
using GaldaTec.RulesEngine;
using Text = UnityEngine.UI.Text;

public class CharacterCardWidget : MonoBehaviour
{
	/// <summary>
	/// Lazily finds the RectTweenScale on this object, or adds one that scales from zero to one,
	/// and caches it.
	/// </summary>
	public RectTweenScale ScaleTween {
		get {
			scaleTween = scaleTween ?? GetComponent<RectTweenScale>();
			if (!scaleTween) {
				scaleTween = gameObject.AddComponent<RectTweenScale>();
				scaleTween.from = Vector3.zero;
				scaleTween.to = Vector3.one;
			}
			return scaleTween;
		}
	}

	/// <summary>
	/// Lazily finds or adds the RectTweenPosition and caches it; its from and to are set on each
	/// Open.
	/// </summary>
	public RectTweenPosition PositionTween {
		get {
			positionTween = 	positionTween ?? GetComponent<RectTweenPosition>();
			if (!positionTween) {
				positionTween = gameObject.AddComponent<RectTweenPosition>();
			}
			return positionTween;
		}
	}

	public RectTransform RectTransform {
		get {
			rectTransform = rectTransform ?? GetComponent<RectTransform>();
			return rectTransform;
		}
	}

	/// <summary>
	/// True after Open and false after Close, even while the close animation is still playing.
	/// </summary>
	public bool IsOpen {
		get {
			return open;
		}
	}
	


	[SerializeField]
	private Image portraitImage;

	[SerializeField]
	private Text badgeNumberText;

	[SerializeField]
	private Text characterNameText;

	[SerializeField]
	private Text characterRankText;

	[SerializeField]
	private Text skillOneText;

	[SerializeField]
	private Text skillTwoText;

	[SerializeField]
	private Text investigateSkillText;

	[SerializeField]
	private Text arrestSkillText;

    [SerializeField]
	private Text emergencySkillText;
    	
	[SerializeField]
	private Image signatureImage;

	private bool open = false;
	private RectTweenScale scaleTween;
	private RectTweenPosition positionTween;
	private RectTransform rectTransform;

	/// <summary>
	/// Does nothing when playerInfo is null. Skill values come from the player row's skill_ fields,
	/// and the name comes from the nested police row's id.
	/// </summary>
	public void SetInfo(GameState state, Row playerInfo) {
		if (playerInfo != null) {
            var policeRow = playerInfo.Get<Row>("police");
            
            string characterName = (string)policeRow.Get<HardCore.Blackboard.Text>("id");

			// Numbers are cast to int before display, so a stored 3.7 shows as 3.
			investigateSkillText.text = "<b>" + ((int)playerInfo.Get<Number>("skill_investigate")).ToString() + "</b>";
			arrestSkillText.text = "<b>" + ((int)playerInfo.Get<Number>("skill_arrest")).ToString() + "</b>";
            emergencySkillText.text = "<b>" + ((int)playerInfo.Get<Number>("skill_emergency")).ToString() + "</b>";
            characterNameText.text = "<b>" + characterName.ToUpper () + "</b>";

			// When no card asset matches the name, the portrait, badge, rank, skill and signature
			// keep whatever they showed before.
			var characterCard = UI.Instance.Assets.GetCharacterCard(characterName);
			if (characterCard != null) {
				portraitImage.sprite = characterCard.portraitSprite;
				badgeNumberText.text = "<b>Badge No." + characterCard.badgeNumber + "</b>";
				characterRankText.text = "<b>" + characterCard.rank + "</b>";
				skillOneText.text = characterCard.skillOne.text;
				// A card without a second skill hides that text instead of leaving the old value
				// visible.
				if (characterCard.skillTwo != null) {
					skillTwoText.text = characterCard.skillTwo.text;
					skillTwoText.gameObject.SetActive(true);
				} else {
					skillTwoText.gameObject.SetActive(false);
				}
				signatureImage.sprite = characterCard.signatureSprite;
				signatureImage.SetNativeSize();
			}
		}
	}

	/// <summary>
	/// Same display as SetInfo, but reads unprefixed skill fields and the id from the police row
	/// itself.
	/// </summary>
	public void SetInfoFromPolice(Row police) {

		string characterName = (string)police.Get<HardCore.Blackboard.Text>("id");

		investigateSkillText.text = "<b>" + ((int)police.Get<Number>("investigate")).ToString() + "</b>";
		arrestSkillText.text = "<b>" + ((int)police.Get<Number>("arrest")).ToString() + "</b>";
		emergencySkillText.text = "<b>" + ((int)police.Get<Number>("emergency")).ToString() + "</b>";
		characterNameText.text = "<b>" + characterName.ToUpper () + "</b>";

		var characterCard = UI.Instance.Assets.GetCharacterCard(characterName);
		if (characterCard != null) {
			portraitImage.sprite = characterCard.portraitSprite;
			badgeNumberText.text = "<b>Badge No." + characterCard.badgeNumber + "</b>";
			characterRankText.text = "<b>" + characterCard.rank + "</b>";
			skillOneText.text = characterCard.skillOne.text;
			if (characterCard.skillTwo != null) {
				skillTwoText.text = characterCard.skillTwo.text;
				skillTwoText.gameObject.SetActive(true);
			} else {
				skillTwoText.gameObject.SetActive(false);
			}
			signatureImage.sprite = characterCard.signatureSprite;
			signatureImage.SetNativeSize();
		}
	}

	public void Open(Transform toTransform) {
		// Drops a listener left by an earlier Close, so a close tween finishing after this call
		// cannot deactivate the reopened card.
		ScaleTween.onFinishedEvent.RemoveListener(OnCloseFinished);
		ScaleTween.Sample(1);

		open = true;

		// Moves the target's world position into this card's local space and adds the current
		// anchored position to get the target as an anchored position. For example, a card
		// anchored at (100, 0) with the target 50 units to its right gives (150, 0).
		Vector2 toPosition = RectTransform.InverseTransformPoint (toTransform.position) + (Vector3)RectTransform.anchoredPosition;

		PositionTween.from = RectTransform.anchoredPosition;
		PositionTween.to = toPosition;

		ScaleTween.PlayForward ();
		PositionTween.PlayForward ();

		gameObject.SetActive (true);


	}

	public void Close() {
		open = false;

		ScaleTween.PlayReverse ();
		PositionTween.PlayReverse ();

		// The listener is added after the reverse play starts, and OnCloseFinished removes it
		// again, so it handles one close only.
		ScaleTween.onFinishedEvent.AddListener(OnCloseFinished);
	}

	void OnCloseFinished() {
		gameObject.SetActive (false);
		ScaleTween.onFinishedEvent.RemoveListener(OnCloseFinished);
	}
}
