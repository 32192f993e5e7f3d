/*
 * Runs the gas-leak explosion test as a timed sequence driven from Update. Once the entry
 * animation ends, it waits, animates a dice roll and shows the rolled value. It then either
 * reveals the explosion or no-explosion object and ends its Ugi, or hands off to the air-support
 * dialog. SetInfo supplies the state, roll and expected result first, and ProcessEvent can replace
 * the roll and result and jump the sequence forward.
 */
using UnityEngine;
using GaldaTec.RulesEngine;

public class TestForGasLeakExplosionDialog : MonoBehaviour {

  public enum Result {
    NoExplosion,
    Explosion,
    PreventWithAirSupport,
  }

  enum Progress {
    Entering,
    Intro,
    WaitingForRoll,
    ShowRoll,
    ShowAirSupport,
    ShowResult
  }

  [Header("Widgets")]
  [SerializeField] private EventCardWidget gasLeakCardWidget;
  [SerializeField] private DiceRollWidget diceRollWidget;

  [SerializeField] private GameObject noExplosion;
  [SerializeField] private GameObject explosion;

  [SerializeField]
  [Header("Timers")]
  [Range(0f, 5f)]
  float waitForDiceRoll = 1f;
  [Range(0f, 5f)]
  [SerializeField] float diceRollDuration = 2f;
  [Range(0f, 5f)]
  [SerializeField] float showDiceRollDuration = 0.5f;
  [Range(0f, 5f)]
  [SerializeField] float showResultDuration = 2f;
  
  GameState gameState;
  AirSupportDialogHandler airSupport;

  int roll;
  Result result;

  Progress progress = Progress.Entering;
  Ugi ugi = null;

  /// <summary>
  /// Null until a phase starts timing, so the timed phases cannot advance before a timestamp
  /// exists; each transition stamps it again.
  /// </summary>
  float? timer = null;

  public void SetInfo(GameState gameState, AirSupportDialogHandler airSupport, int roll, Result result) {
    HardCore.Blackboard.Row eventCard = ((HardCore.Blackboard.Query)gameState.staticData.data["eventCards"]).Where("special", (HardCore.Blackboard.Value)"gasLeak").First();
    gasLeakCardWidget.Show(gameState, eventCard);

    noExplosion.SetActive(false);
    explosion.SetActive(false);

    this.gameState = gameState;
    this.airSupport = airSupport;
    this.roll = roll;
    this.result = result;
    // Resetting to Entering restarts the whole sequence from the entry wait.
    progress = Progress.Entering;
  }

  public void ProcessEvent(string[] tokens, GameState endState) {
    // Example: tokens DIE_ROLL, 3, gasleak set roll to 3 without changing progress, so the value
    // only shows if it arrives before Intro starts the dice.
    switch (tokens[0]) {
      case "DIE_ROLL":
        if (tokens.Length == 3) {
          switch (tokens[2]) {
            case "gasleak":
              int r;
              if (int.TryParse(tokens[1], out r)) {
                roll = r;
              }
              break;
            default:
              break;

          }
        }
        break;
      case "GAS_EXPLODED":
        if (tokens.Length == 1) {
          result = TestForGasLeakExplosionDialog.Result.Explosion;
          // An explosion always shows 6 and jumps straight to ShowRoll, bypassing the dice
          // animation.
          roll = 6;
          progress = Progress.ShowRoll;
          timer = Time.time;
        }
        break;
      case "GAS_DID_NOT_EXPLODE":
        if (tokens.Length == 1) {
          result = TestForGasLeakExplosionDialog.Result.NoExplosion;
          // The int overload excludes the upper bound, so the shown value is 1 to 5, never the 6
          // used for an explosion.
          roll = Random.Range(1, 6);
          progress = Progress.Intro;
          timer = Time.time;
        }
        break;
    }
  }

  private void Start() {
    ugi = GetComponent<Ugi>();
    diceRollWidget.onFinishedEvent.AddListener(OnDiceRollComplete);

    UI.Instance.GameplayScreen.AirSupportDialogHandler.AllowEventProcessing(true);
  }

  void Update() {
    switch (progress) {
      case Progress.Entering:
        // With no Ugi component there is nothing to wait for, so the intro starts on the first
        // frame.
        if (ugi == null || !ugi.IsEntering) {
          timer = Time.time;
          progress = Progress.Intro;
        }
        break;
      case Progress.Intro:
        // Example: with waitForDiceRoll 1 and timer 10.0, the dice start rolling on the first
        // frame after Time.time passes 11.0.
        if (timer != null && Time.time > timer + waitForDiceRoll) {
          ShowDiceRoll();
          progress = Progress.WaitingForRoll;
          timer = Time.time;
        }
        break;
      // Left only through OnDiceRollComplete or a GAS_EXPLODED or GAS_DID_NOT_EXPLODE event.
      case Progress.WaitingForRoll:
        // do nothing
        break;
      case Progress.ShowRoll:
        if (timer != null && Time.time > timer + showDiceRollDuration) {
          progress = Progress.ShowResult;
          timer = Time.time;

          switch (result) {
            case Result.NoExplosion:
              ShowNoExplosion();
              break;
            case Result.Explosion:
              ShowExplosion();
              break;
            // Air support takes over here, so ShowResult below never ends the Ugi for this
            // outcome.
            case Result.PreventWithAirSupport:
              airSupport.AllowEventProcessing(true);
              airSupport.Create(gameState);
              break;
          }
        }

        break;
      case Progress.ShowResult:
        if(result != Result.PreventWithAirSupport) {
          if (timer != null && Time.time > timer + showResultDuration) {
            Ugi ugi = GetComponent<Ugi>();
            if (ugi != null) {
              ugi.End();
            }
          }
        }
        break;
    }
  }

  void ShowDiceRoll() {
    diceRollWidget.RollDice(roll, diceRollDuration);
  }

  void OnDiceRollComplete() {
    // Ignores completions outside WaitingForRoll, such as one arriving after GAS_EXPLODED already
    // jumped to ShowRoll.
    if (progress != Progress.WaitingForRoll)
      return;

    progress = Progress.ShowRoll;
    timer = Time.time;
  }

  void ShowNoExplosion() {
    noExplosion.SetActive(true);
  }

  void ShowExplosion() {
    explosion.SetActive(true);
  }
}
