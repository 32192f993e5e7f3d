/// <summary>
/// Shows how many donuts a player has, greys the widget out for anyone but the current player and,
/// for the current player, lets donuts be committed or uncommitted. Create reads the shared "game"
/// row to work out the count, the highlight and which buttons to show. OnClick and the two button
/// handlers re-check the phase and PleaseMayI before sending COMMIT_DONUT or UNCOMMIT_DONUT through
/// UI.Instance.GameState. In the emergency, bustpunks and investigate phases, OnBeginDrag spawns a
/// DonutCardDragGhost from dragClone and keeps it in cachedGhost, and OnDrag and OnEndDrag pass
/// their events on to it.
/// </summary>
public class PlayerDonutWidget : AbstractSkillWidget, UnityEngine.EventSystems.IEventSystemHandler, UnityEngine.EventSystems.IDragHandler, UnityEngine.EventSystems.IBeginDragHandler, UnityEngine.EventSystems.IEndDragHandler {
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text countText;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject greyObject;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject highlight;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject commitButton;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject uncommitButton;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject dragClone;
    /// <summary>
    /// Assigned only in OnBeginDrag and only when the test on it is false; Unity's bool conversion
    /// is false for both null and a destroyed object, so a new ghost is made only when no live one
    /// is held.
    /// </summary>
    private DonutCardDragGhost cachedGhost;
    private UnityEngine.RectTransform commitRect;
    private UnityEngine.RectTransform uncommitRect;
    public UnityEngine.RectTransform CommitRect {
        get {
            // The component is looked up on first access and reused after that.
            this.commitRect = (this.commitRect ?? this.commitButton.GetComponent<UnityEngine.RectTransform>());
            return this.commitRect;
        }
    }
    public UnityEngine.RectTransform UncommitRect {
        get {
            this.uncommitRect = (this.uncommitRect ?? this.uncommitButton.GetComponent<UnityEngine.RectTransform>());
            return this.uncommitRect;
        }
    }
    public override void Create(GaldaTec.RulesEngine.GameState state, HardCore.Blackboard.Row playerInfo) {
        GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
        // The current player is read from the first row of the "game" query; the same row also
        // supplies committedDonuts and phase below.
        HardCore.Blackboard.Row currentPlayer = ((HardCore.Blackboard.Query)state.state["game"]).First().Get<HardCore.Blackboard.Row>("currentPlayer");
        int donutCount = (int)playerInfo.Get<HardCore.Blackboard.Number>("donuts");
        this.highlight.SetActive(false);
        this.commitButton.SetActive(false);
        this.uncommitButton.SetActive(false);
        // Reference identity, not field equality, decides whether this widget belongs to the
        // current player.
        if (object.ReferenceEquals(currentPlayer, playerInfo)) {
            HardCore.Blackboard.Number number = ((HardCore.Blackboard.Query)state.state["game"]).First().Get<HardCore.Blackboard.Number>("committedDonuts");
            if (number != null) {
                // Committed donuts are not shown as available; for example, 5 donuts with 2
                // committed display as 3.
                donutCount -= (int)number;
            }
            // The highlight depends only on permission, while the buttons below also need the
            // "move" phase.
            if (gameplayScreen.PleaseMayI("COMMIT_DONUT") || gameplayScreen.PleaseMayI("UNCOMMIT_DONUT")) {
                this.highlight.SetActive(true);
            }
            string phase = (string)((HardCore.Blackboard.Query)state.state["game"]).First().Get<HardCore.Blackboard.Text>("phase");
            if (phase == "move") {
                this.commitButton.SetActive(gameplayScreen.PleaseMayI("COMMIT_DONUT"));
                this.uncommitButton.SetActive(gameplayScreen.PleaseMayI("UNCOMMIT_DONUT"));
            }
        }
        this.countText.text = donutCount.ToString();
        // Every player except the current one gets the grey overlay.
        this.greyObject.SetActive(!object.ReferenceEquals(currentPlayer, playerInfo));
    }
    /// <summary>
    /// Events leave this widget unchanged, so its display changes only when Create runs again.
    /// </summary>
    public override void ProcessEvent(string[] tokens, HardCore.Blackboard.Database state) {
    }
    public void OnClick() {
        // Acts as a toggle: if either button is showing, both are hidden; otherwise visibility is
        // worked out again from the phase and permissions.
        if (this.commitButton.activeInHierarchy || this.uncommitButton.activeInHierarchy) {
            this.commitButton.SetActive(false);
            this.uncommitButton.SetActive(false);
        } else {
            UnityGameState gameState = UI.Instance.GameState;
            GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
            string phase = (string)((HardCore.Blackboard.Query)gameState.CurrentState.state["game"]).First().Get<HardCore.Blackboard.Text>("phase");
            if (phase == "move") {
                this.commitButton.SetActive(gameplayScreen.PleaseMayI("COMMIT_DONUT"));
                this.uncommitButton.SetActive(gameplayScreen.PleaseMayI("UNCOMMIT_DONUT"));
            }
        }
    }
    public void CommitDonutToMove() {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
        string phase = (string)((HardCore.Blackboard.Query)gameState.CurrentState.state["game"]).First().Get<HardCore.Blackboard.Text>("phase");
        // Phase and permission are checked again when the command is sent, because they may have
        // changed since the button was shown.
        if (phase == "move" && gameplayScreen.PleaseMayI("COMMIT_DONUT")) {
            gameState.SetCommand("COMMIT_DONUT");
        }
    }
    public void UncommitDonutToMove() {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
        string phase = (string)((HardCore.Blackboard.Query)gameState.CurrentState.state["game"]).First().Get<HardCore.Blackboard.Text>("phase");
        if (phase == "move" && gameplayScreen.PleaseMayI("UNCOMMIT_DONUT")) {
            gameState.SetCommand("UNCOMMIT_DONUT");
        }
    }
    public void OnBeginDrag(UnityEngine.EventSystems.PointerEventData eventData) {
        UnityGameState gameState = UI.Instance.GameState;
        GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;
        string phase = (string)((HardCore.Blackboard.Query)gameState.CurrentState.state["game"]).First().Get<HardCore.Blackboard.Text>("phase");
        string key = "COMMIT_DONUT";
        bool mayCommit = gameplayScreen.PleaseMayI(key);
        // Dragging uses different phases from the buttons, and it needs only COMMIT_DONUT
        // permission.
        bool dragPhase = phase == "emergency" || phase == "bustpunks" || phase == "investigate";
        if (!this.cachedGhost && mayCommit && dragPhase) {
            UnityEngine.Transform transform = UI.Instance.GameplayScreen.transform;
            UnityEngine.GameObject gameObject = UnityEngine.Object.Instantiate<UnityEngine.GameObject>(this.dragClone);
            UnityEngine.RectTransform rectTransform = gameObject.transform as UnityEngine.RectTransform;
            // The clone is first placed at this widget's origin, then moved under the gameplay
            // screen with worldPositionStays true, so it stays where the widget is.
            rectTransform.SetParent(this.RectTransform, false);
            rectTransform.anchoredPosition = UnityEngine.Vector2.zero;
            rectTransform.SetParent(transform, true);
            this.cachedGhost = gameObject.GetComponent<DonutCardDragGhost>();
            this.cachedGhost.AllowDrag(true);
            // The ghost receives this first event so that its drag starts from the same pointer
            // data.
            this.cachedGhost.OnBeginDrag(eventData);
        }
    }
    public void OnDrag(UnityEngine.EventSystems.PointerEventData eventData) {
        // If no live ghost exists, for example because the begin-drag checks failed, the drag
        // events are dropped.
        if (this.cachedGhost) {
            this.cachedGhost.OnDrag(eventData);
        }
    }
    public void OnEndDrag(UnityEngine.EventSystems.PointerEventData eventData) {
        if (this.cachedGhost) {
            this.cachedGhost.OnEndDrag(eventData);
        }
    }
}
