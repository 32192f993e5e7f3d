/*
 * Base behaviour for gameplay popups that drives their layout and animation. Create hides,
 * recolors or disables parts of the dialog depending on online mode and whether the local team is
 * the current team, then hands off to the subclass's OnCreate. Open slides the dialog in while
 * scaling it from zero to full size. Close, Minimize and Maximize each slide it vertically with
 * the one shared position tween, swapping the tween's finished listener so only the latest
 * action's callback runs. Button commands reach the game state only if the gameplay screen
 * approves them.
 */
using UnityEngine;
using GaldaTec.RulesEngine;
using System;
using System.Linq;
using UnityEngine.UI;

public abstract class AbstractModalDialog : MonoBehaviour
{
	/// <summary>
	/// Pairs a graphic with the color it takes while online and it is not the local team's turn;
	/// the color defaults to gray.
	/// </summary>
	[System.Serializable]
	public class InactiveGraphic
	{
		[SerializeField] private Graphic m_graphic;
		[SerializeField] private Color m_color = Color.gray;

		public Graphic graphic { get { return m_graphic; } }
		public Color color { get { return m_color; } }
	}

	[SerializeField] protected InactiveGraphic[] inactiveGraphics;
	[SerializeField] protected Selectable[] inactiveButtons;

	// online stuff
	[SerializeField] protected GameObject[] currentPlayerObjects;
	[SerializeField] protected GameObject[] otherPlayerObjects;

	// optional minimize dialog functionality
	[SerializeField] private GameObject minimizeButton;
	[SerializeField] private GameObject maximizeButton;

	private RectTweenPosition m_positionTween;
	/// <summary>
	/// Looks the tween up on first use, and adds one with the dialog handler's default duration if
	/// the object has none.
	/// </summary>
	protected RectTweenPosition positionTween
	{
		get
		{
			m_positionTween = m_positionTween ?? GetComponent<RectTweenPosition>();

			if (!m_positionTween)
			{
				m_positionTween = gameObject.AddComponent<RectTweenPosition>();
				m_positionTween.duration = UI.Instance.GameplayScreen.ModalDialogHandler.DefaultTransitionDuration;
			}

			return m_positionTween;
		}
	}

	private RectTweenScale m_scaleTween;
	protected RectTweenScale scaleTween
	{
		get
		{
			m_scaleTween = m_scaleTween ?? GetComponent<RectTweenScale>();

			if (!m_scaleTween)
			{
				m_scaleTween = gameObject.AddComponent<RectTweenScale>();
				m_scaleTween.duration = UI.Instance.GameplayScreen.ModalDialogHandler.DefaultTransitionDuration;
			}

			return m_scaleTween;
		}
	}

	private RectTransform m_rectTransform;
	protected RectTransform rectTransform
	{
		get
		{
			m_rectTransform = m_rectTransform ?? GetComponent<RectTransform>();
			return m_rectTransform;
		}
	}

	protected void Open(Vector2 startPoint)
	{
		rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
		rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
		rectTransform.pivot = new Vector2(0.5f, 0.5f);

		var rect = UI.Instance.RectSize;

		// Scoot the popup into the visible area
		var visibleY = (rectTransform.rect.height / 2f) + (rect.y / 2f - rectTransform.rect.height);
		var endPoint = new Vector2(0, visibleY);

		Open(startPoint, endPoint);
	}

	protected void Open(Vector2 startPoint, Vector2 endPoint)
	{
		positionTween.from = startPoint;
		positionTween.to = endPoint;
		positionTween.ResetAndPlay(true);

		scaleTween.from = Vector3.zero;
		scaleTween.to = Vector3.one;
		scaleTween.ResetAndPlay(true);

		// Clearing first keeps an earlier callback from firing, such as a pending close that would
		// destroy the dialog.
		positionTween.onFinishedEvent.RemoveAllListeners();
		positionTween.onFinishedEvent.AddListener(OnOpenFinished);
	}

	public void Create(GameState state)
	{
		int myTeam = UI.Instance.GameplayScreen.MyTeam;
		int currentTeam = UI.Instance.GameplayScreen.CurrentPlayerTeam;
		bool online = UI.Instance.FlowMan.OnlineMode;

		// inactive UI features
		if (online && myTeam != currentTeam)
		{
			for (int i = 0; i < inactiveGraphics.Length; i++)
			{
				InactiveGraphic graphic = inactiveGraphics[i];
				if (graphic.graphic) { graphic.graphic.color = graphic.color; }
			}

			for (int i = 0; i < inactiveButtons.Length; i++)
			{
				if (inactiveButtons[i]) { inactiveButtons[i].interactable = false; }
			}
		}

		// Offline, the current-player objects are always shown and the other-player objects
		// hidden, whatever the team numbers are.
		if (online)
		{
			for (int i = 0; i < currentPlayerObjects.Length; i++)
			{
				if (currentPlayerObjects[i]) { currentPlayerObjects[i].SetActive(myTeam == currentTeam); }
			}

			for (int i = 0; i < otherPlayerObjects.Length; i++)
			{
				if (otherPlayerObjects[i]) { otherPlayerObjects[i].SetActive(myTeam != currentTeam); }
			}
		}
		else
		{
			for (int i = 0; i < currentPlayerObjects.Length; i++)
			{
				if (currentPlayerObjects[i]) { currentPlayerObjects[i].SetActive(true); }
			}

			for (int i = 0; i < otherPlayerObjects.Length; i++)
			{
				if (otherPlayerObjects[i]) { otherPlayerObjects[i].SetActive(false); }
			}
		}

		// The dialog starts maximized, so only the minimize button is visible.
		if (minimizeButton)
		{
			minimizeButton.SetActive(true);

			Button button = minimizeButton.GetComponent<Button>();
			if (button) { button.onClick.AddListener(Minimize); }
		}

		if (maximizeButton)
		{
			maximizeButton.SetActive(false);

			Button button = maximizeButton.GetComponent<Button>();
			if (button) { button.onClick.AddListener(Maximize); }
		}

		OnCreate(state, myTeam, currentTeam, online);
	}

	/// <summary>
	/// Team and mode are read again on every event, so the subclass always gets the current values.
	/// </summary>
	public void ProcessEvent(string[] tokens, GameState state)
	{
		int myTeam = UI.Instance.GameplayScreen.MyTeam;
		int currentTeam = UI.Instance.GameplayScreen.CurrentPlayerTeam;
		bool online = UI.Instance.FlowMan.OnlineMode;

		OnProcessEvent(tokens, state, myTeam, currentTeam, online);
	}

	// Overide these
	protected abstract void OnCreate(GameState state, int myTeam, int currentTeam, bool online);
	protected abstract void OnProcessEvent(string[] tokens, GameState endState, int myTeam, int currentTeam, bool online);

    public void Close()
    {
        var size = UI.Instance.RectSize;

        // Scoot the popup off the screen.
        var visibleY = (size.y / 2f) + (rectTransform.rect.height / 2f);

        positionTween.from = rectTransform.anchoredPosition;
        positionTween.to = new Vector2(0, visibleY);
        positionTween.ResetAndPlay(true);

        positionTween.onFinishedEvent.RemoveAllListeners();
        positionTween.onFinishedEvent.AddListener(OnCloseFinished);
    }

	private void Minimize()
	{
		var size = UI.Instance.RectSize;

		// Uses the same off-screen target as Close, but the finished callback keeps the object
		// alive.
		var hiddenY = size.y / 2f + rectTransform.rect.height / 2f;

		positionTween.from = rectTransform.anchoredPosition;
		positionTween.to = new Vector2(0, hiddenY);
		positionTween.ResetAndPlay(true);

		positionTween.onFinishedEvent.RemoveAllListeners();
		positionTween.onFinishedEvent.AddListener(OnMinimizeFinished);
	}

	private void Maximize()
	{
		var size = UI.Instance.RectSize;

		// With 1000 and 200 this gives 400, the same resting position that the single-argument
		// Open computes.
		var visibleY = size.y / 2f - rectTransform.rect.height / 2f;

		positionTween.from = rectTransform.anchoredPosition;
		positionTween.to = new Vector2(0, visibleY);
		positionTween.ResetAndPlay(true);

		positionTween.onFinishedEvent.RemoveAllListeners();
		positionTween.onFinishedEvent.AddListener(OnMaximizeFinished);
	}
	
    private void OnOpenFinished()
    {
	}
	
	private void OnCloseFinished()
	{
        // The object is removed once the slide ends, so a closed dialog can't be reopened.
        Destroy(gameObject);
	}

	private void OnMinimizeFinished()
	{
		// The buttons swap only when the slide has finished, not while it is moving.
		if (minimizeButton) { minimizeButton.SetActive(false); }
		if (maximizeButton) { maximizeButton.SetActive(true); }
	}

	private void OnMaximizeFinished()
	{
		if (minimizeButton) { minimizeButton.SetActive(true); }
		if (maximizeButton) { maximizeButton.SetActive(false); }
	}
	
	/// <summary>
	/// A command that PleaseMayI rejects is dropped without any feedback.
	/// </summary>
	protected void OnButtonClick(string command)
	{
		var gameState = UI.Instance.GameState;
		var gameplayScreen = UI.Instance.GameplayScreen;

		// set the prepared response if its a valid command
		if (gameplayScreen.PleaseMayI(command))
		{
			gameState.SetCommand(command);
		}
	}
}
