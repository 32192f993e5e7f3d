/*
 * Plays a timed dice-roll animation. RollDice stores the result and duration and enables the
 * component. Update then cycles animation frames at a fixed rate until the duration ends, shows
 * the landed face, disables itself and fires the finished event.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class DiceRollWidget : MonoBehaviour {

	public UnityEvent onFinishedEvent => m_onFinishedEvent;
	
	[SerializeField] private Image m_diceImage;
	[SerializeField] private Sprite[] m_landedSprites;
	[SerializeField] private Sprite[] m_animationSprites;
	[SerializeField] private UnityEvent m_onFinishedEvent;
	[SerializeField] private string diceRollAudioId = string.Empty;

	[MinValue(0f)]
	[SerializeField] private float m_animationFPS = 30f;
	[MinValue(0f)]
	[SerializeField] private float m_animDuration = 2f;

	[Range( 1, 6 )]
	public int testResult = 1;

	private int cachedResult;
	private float cachedDuration;

	private float rollTimer;
	private float frameTimer;
	private float frameDuration;

	private int frameIndex;

	private void Awake() {
		// Starts disabled so that Update runs only after RollDice.
		this.enabled = false;
	}

	private void Update() {
		// Update roll duration
		rollTimer = Mathf.Clamp( rollTimer + Time.deltaTime, 0, cachedDuration );
		// Clamping makes each timer land exactly on its limit, so the equality checks are
		// reliable; at 30 FPS a frame lasts about 0.033 s.
		frameTimer = Mathf.Clamp( frameTimer + Time.deltaTime, 0, frameDuration );
		if ( frameTimer == frameDuration ) {
			frameTimer = 0;
			frameIndex = (int)Mathf.Repeat(frameIndex + 1, m_animationSprites.Length - 1);
			m_diceImage.sprite = m_animationSprites[frameIndex];
		}
		// Check if we've reached our target time
		if ( rollTimer == cachedDuration ) {
			this.enabled = false;
			// The result is one-based: a result of 6 shows m_landedSprites[5].
			m_diceImage.sprite = m_landedSprites[cachedResult - 1];
			if ( m_onFinishedEvent != null )
				m_onFinishedEvent.Invoke();
		}

	}

	[ContextMenu( "test" )]
	private void Test() {
		RollDice( testResult );
	}

	public void RollDice( int result ) {
		RollDice( result, m_animDuration );
	}

	public void RollDice( int result, float duration ) {
		AudioController.Play(diceRollAudioId);
		cachedResult = result;
		cachedDuration = duration;
		rollTimer = 0;
		frameTimer = 0;
		// A zero FPS gives a 1000-second frame, so the sprite effectively never changes during the
		// roll.
		frameDuration = m_animationFPS > 0 ? (1f / m_animationFPS) : 1000f;
		this.enabled = true;
	}
}
