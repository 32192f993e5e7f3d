/*
 * Opens one detail popup at a time over a shared background: each Create method shows the
 * background, instantiates its prefab through CreatePopup, which first destroys any popup already
 * open, and passes the data to that prefab's popup component. DismissCurrentPopup hides the
 * background and destroys the open popup; the event card popup is a separate widget that is shown
 * and hidden in place rather than created.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;

public class DetailPopupHandler : MonoBehaviour
{
  [SerializeField]
  private GameObject background;

  [Header("Emergency Popups")]
  [SerializeField]
  private GameObject emergencyDetailPopup;

  [SerializeField]
  private GameObject incidentDetailPopup;

  [SerializeField]
  private GameObject memorandumPopup;

  [SerializeField]
  private EventCardWidget eventCardPopup;

  [SerializeField]
  [Header("Investigation Deck Popup")]
  private GameObject investigationDeckPopup;
  
  [SerializeField]
  [Header("Bad Hood Popup")]
  private GameObject badHoodPopup;

  /// <summary>
  /// The single popup instance currently open; CreatePopup replaces it and DismissCurrentPopup
  /// destroys it.
  /// </summary>
  private GameObject cachedDetailPopup;

  private RectTransform rectTransform;

  private void Start()
  {
    background.SetActive(false);
    // Cached here for CreatePopup, which parents each new popup under this transform, so Start
    // must run before any popup is created.
    this.rectTransform = base.transform as RectTransform;
  }

  public GameObject CreateEmergencyPopup(GameState state, Row card, bool showButtons = true)
  {
    background.SetActive(true);
    CreatePopup(emergencyDetailPopup);
      
    // If the prefab lacks the expected component, the popup stays instantiated with the background
    // active while null is returned; the other Create methods behave the same way.
    EmergencyDetailPopup popup = cachedDetailPopup.GetComponent<EmergencyDetailPopup>();
    if (popup != null)
    {
      popup.SetInfo(state, card, showButtons);
      return popup.gameObject;
    }
    
    return null;
  }

  public GameObject CreateIncidentPopup(GameState state, Row card, bool showButtons = true)
  {
    string title = card.Get<Text>("title");
    // Cards titled "Escort Van" are shown with the memorandum popup instead of the incident popup.
    if (title == "Escort Van")
    {
      return UI.Instance.GameplayScreen.DetailPopupHandler.CreateMemorandumPopup(state, card);
    }

    background.SetActive(true);
    CreatePopup(incidentDetailPopup);
    
    IncidentDetailPopup popup = cachedDetailPopup.GetComponent<IncidentDetailPopup>();
    if (popup != null)
    {
      popup.SetInfo(state, card, showButtons);
      return popup.gameObject;
    }
    
    return null;
  }

  public GameObject CreateMemorandumPopup(GameState state, Row card)
  {
    background.SetActive(true);
    CreatePopup(memorandumPopup);
      
    MemorandumDetailPopup popup = cachedDetailPopup.GetComponent<MemorandumDetailPopup>();
    if (popup != null)
    {
      popup.SetInfo(state, card);
      return popup.gameObject;
    }
    
    return null;
  }

  public GameObject CreateInvestigationDeckPopup(string name, string displayName, string location, int quantity)
  {
    background.SetActive(true);
    CreatePopup(investigationDeckPopup);
      
    InvestigationDeckPopup popup = cachedDetailPopup.GetComponent<InvestigationDeckPopup>();
    if (popup != null)
    {
      popup.SetInfo(name, displayName, location, quantity);
      return popup.gameObject;
    }
    
    return null;
  }

  public GameObject CreateBadHoodPopup(int location, int punkCount, bool showGangDetails)
  {
    // Uses the current state from UI.Instance when the caller has no state at hand.
    return CreateBadHoodPopup(UI.Instance.GameState.CurrentState, location, punkCount, showGangDetails);
  }

  public GameObject CreateBadHoodPopup(GameState gameState, int location, int punkCount, bool showGangDetails)
  {
    background.SetActive(true);
    CreatePopup(badHoodPopup);
      
    BadHoodPopup popup = cachedDetailPopup.GetComponent<BadHoodPopup>();
    if (popup != null)
    {
      popup.SetInfo(gameState, location, punkCount, showGangDetails);
      return popup.gameObject;
    }
    
    return null;
  }

  public void DismissCurrentPopup()
  {
    background.SetActive(false);
    if (cachedDetailPopup != null)
    {
      Destroy(cachedDetailPopup);
    }
  }

  public void ShowEventCardDetail(GameState state, Row eventCard)
  {
    // The event card is shown as interactive only when no modal dialog is active.
    eventCardPopup.Show(state, eventCard, UI.Instance.ModalDialogIsActive == false);
  }

  public void HideEventCardDetail()
  {
    eventCardPopup.Hide();
  }

  private void CreatePopup(GameObject prefab)
  {
    // Destroying the previous popup keeps at most one detail popup open.
    if (cachedDetailPopup != null)
    {
      Destroy(cachedDetailPopup);
    }

    cachedDetailPopup = Instantiate(prefab);
    var rectTransform = (cachedDetailPopup.transform as RectTransform);
    // Passing false keeps the prefab's local layout instead of its world position.
    rectTransform.SetParent(this.rectTransform, false);
  }
}
