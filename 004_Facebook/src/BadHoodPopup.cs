/*
 * Fills a popup about one hood from the game state's tables: the active gang there, a row of
 * member icons, the murderer marker and two action buttons. SetInfo stores the hood number first,
 * and every later refresh, button handler and ChangeToGang builds its queries and command strings
 * from that stored value. ChangeToGang and the FormAGang coroutine then switch the existing member
 * icons to the gang sprite one at a time.
 */
using System.Collections;
using System.Collections.Generic;
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using UnityEngine;
using UnityEngine.UI;
using Text = HardCore.Blackboard.Text;

public class BadHoodPopup : MonoBehaviour
{
  [SerializeField]
  [Header("Gang")]
  private RectTransform gangWidget;

  [SerializeField]
  private RectTransform gangDetails;

  [SerializeField]
  private Image gangImage;

  [SerializeField]
  private UnityEngine.UI.Text gangDescription;

  [SerializeField]
  [Header("Members")]
  private LayoutGroup badHoodMembers;

  [SerializeField]
  private Image badHoodMemberPrefab;

  [SerializeField]
  private Sprite badHoodPunkSprite;

  [SerializeField]
  private Sprite badHoodGangSprite;

  [SerializeField]
  [Header("Murderer")]
  private RectTransform murderer;

  [SerializeField]
  private Image murdererImage;

  [Header("Buttons")]
  [SerializeField]
  private GameObject bustPunksButton;

  [SerializeField]
  private GameObject endMoveAndBustButton;

  /// <summary>
  /// Hood number from the last SetInfo call; the button handlers and ChangeToGang read it, so
  /// SetInfo must run before them.
  /// </summary>
  private int cachedHood;

  public void SetInfo(GameState gameState, int hood, int punks, bool showGangDetails)
  {
    // Stored before the refreshes because RefreshMurderer and RefreshActionButtons compare against
    // cachedHood rather than the hood argument.
    cachedHood = hood;
    bool hasGang = RefreshGang(gameState, hood, showGangDetails);
    // Members get the gang sprite only when the hood has a gang and its details are shown;
    // otherwise they show the punk sprite.
    RefreshMembers(gameState, punks, hasGang && showGangDetails);
    RefreshMurderer(gameState);
    RefreshActionButtons(gameState);
  }

  /// <summary>
  /// Runs only when PleaseMayI accepts the combined movement-and-bust command. If the current
  /// street is among the possible move destinations, it issues a move to that same street, then
  /// queues the bust phase for this hood as a pending command.
  /// </summary>
  public void OnEndMoveAndHandleButtonClicked()
  {
    var gameState = UI.Instance.GameState;
    var gameplayScreen = UI.Instance.GameplayScreen;
    string text = "MOVEMENT_PHASE_TEST_PREPARE_BUSTPUNKS\\" + cachedHood;
    if (gameplayScreen.PleaseMayI(text))
    {
      UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
      var query = gameState.CurrentState.state["game"];
      var currentPlayer = query.First().Get<Row>("currentPlayer");
      string currentStreet = currentPlayer.Get<Row>("street").Get<Text>("name");
      int range = Precinct.Helpers.GetRange(gameState.CurrentState);
      List<string> moveTos = Precinct.Helpers.PossibleMoveDestinations(gameState.CurrentState, currentStreet, range);
      foreach (string destination in moveTos)
      {
        if (destination == currentStreet)
        {
          gameState.SetCommand("MOVE\\" + destination);
          break;
        }
      }
      gameState.AddPendingCommand("PHASE", "PREPARE_BUSTPUNKS\\" + cachedHood);
    }
  }

  /// <summary>
  /// Shows the gang with details, then snapshots the current member icons so the coroutine works on
  /// a fixed list.
  /// </summary>
  public void ChangeToGang(GameState gameState, float delay)
  {
    RefreshGang(gameState, cachedHood, true);
    List<Transform> punks = new List<Transform>();
    for (int i = 0; i < badHoodMembers.transform.childCount; i++)
    {
      punks.Add(badHoodMembers.transform.GetChild(i));
    }
    StartCoroutine(FormAGang(punks, delay));
  }

  /// <summary>
  /// Sends the bust command for the cached hood and closes the popup, but only if PleaseMayI
  /// accepts that command.
  /// </summary>
  public void OnHandleButtonClicked()
  {
    var gameState = UI.Instance.GameState;
    var gameplayScreen = UI.Instance.GameplayScreen;
    string text = "PREPARE_BUSTPUNKS\\" + cachedHood;
    if (gameplayScreen.PleaseMayI(text))
    {
      gameState.SetCommand(text);
      UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
    }
  }

  public void OnCloseButtonClicked()
  {
    UI.Instance.GameplayScreen.DetailPopupHandler.DismissCurrentPopup();
  }

  private bool RefreshGang(GameState gameState, int hood, bool showGangDetails)
  {
    // The first active gang whose hood matches is used; with no match the gang widget is hidden
    // and false is returned.
    var query = gameState.state["activeGangs"];
    var gang = query.Where("hood", hood).First();
    if (gang != null)
    {
      gangWidget.gameObject.SetActive(true);
      string gangName = gang.Get<Text>("name");
      GangCard gangCard = UI.Instance.Assets.GetGangCard(gangName);
      gangImage.sprite = gangCard.sprite;
      gangDescription.text = gangCard.description;
      gangDetails.gameObject.SetActive(showGangDetails);
    }
    else
    {
      gangWidget.gameObject.SetActive(false);
    }
    return gang != null;
  }

  private int RefreshMembers(GameState gameState, int punks, bool isGang)
  {
    // Each child is detached before Destroy because Destroy is deferred to the end of the frame;
    // without the detach childCount would not drop and this loop would not end.
    while (badHoodMembers.transform.childCount > 0)
    {
      Transform transform = badHoodMembers.transform.GetChild(0);
      transform.SetParent(null);
      Destroy(transform.gameObject);
    }

    for (var i = 0; i < punks; i++)
    {
      GameObject guy = Instantiate(badHoodMemberPrefab.gameObject);
      // Passing false keeps the prefab's local layout values so the layout group can place the
      // icon.
      guy.transform.SetParent(badHoodMembers.transform, false);
      Image punkImage = guy.GetComponent<Image>();
      punkImage.sprite = isGang ? badHoodGangSprite : badHoodPunkSprite;
    }
    return badHoodMembers.transform.childCount;
  }

  /// <summary>
  /// Converts one icon per delay, starting from the first child; with three icons and a delay of
  /// 0.5 the sprites change at 0.5, 1.0 and 1.5 seconds.
  /// </summary>
  private IEnumerator FormAGang(List<Transform> punks, float delay)
  {
    while (punks.Count > 0)
    {
      yield return new WaitForSeconds(delay);
      Transform punk = punks[0];
      punks.RemoveAt(0);
      Image punkImage = punk.GetComponent<Image>();
      punkImage.sprite = badHoodGangSprite;
    }
  }

  private bool RefreshMurderer(GameState gameState)
  {
    var gameQuery = gameState.state["game"];
    var gameRow = gameQuery.First();
    var murdererHood = gameRow.Get<Number>("murdererHood");
    // The marker shows when the murderer's hood equals the cached hood; a missing value hides it.
    bool showMurderer = murdererHood != null && murdererHood == cachedHood;
    murderer.gameObject.SetActive(showMurderer);
    var murdererArrestable = gameRow.Get<Bool>("murdererArrestable");
    // The image is fully opaque only when the murderer is also arrestable; for example, murderer
    // in hood 3, cached hood 3 and not arrestable gives a visible marker at alpha 0.5.
    bool hasARedPicket = murdererArrestable != null && murdererArrestable == true && murdererHood != null && murdererHood == cachedHood;
    Color color = Color.white;
    if (!hasARedPicket)
    {
      color.a = 0.5f;
    }
    murdererImage.color = color;
    return showMurderer;
  }

  private void RefreshActionButtons(GameState gameState)
  {
    GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

    // Both buttons are optional; each is shown only when PleaseMayI accepts its command for the
    // given state.
    if (bustPunksButton != null)
    {
      string text = "PREPARE_BUSTPUNKS\\" + cachedHood;
      bool pleaseMayI = gameplayScreen.PleaseMayI(text, gameState);
      Debug.Log("can bust:" + pleaseMayI);
      bustPunksButton.SetActive(pleaseMayI);
    }

    if (endMoveAndBustButton != null)
    {
      endMoveAndBustButton.SetActive(false);
      string text = "MOVEMENT_PHASE_TEST_PREPARE_BUSTPUNKS\\" + cachedHood;
      var pleaseMayI = gameplayScreen.PleaseMayI(text, gameState);
      endMoveAndBustButton.SetActive(pleaseMayI);
    }
  }
}
