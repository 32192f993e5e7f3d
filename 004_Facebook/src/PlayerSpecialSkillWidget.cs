/// <summary>
/// The player's special skill beside the donuts: SWAT shows the SWAT teams left, connected the
/// federal agents left.
/// </summary>
public class PlayerSpecialSkillWidget : AbstractSkillWidget {
    [UnityEngine.SerializeField]
    private UnityEngine.UI.Text countText = null;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject swatIcon = null;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject connectedIcon = null;
    /// <summary>
    /// Names the game row's field that ProcessEvent reads; Create chooses it from the player's
    /// skills.
    /// </summary>
    private string counter = "SWAT";
    public override void Create(GaldaTec.RulesEngine.GameState state, HardCore.Blackboard.Row playerInfo) {
        System.Collections.Generic.List<HardCore.Blackboard.Text> skills = playerInfo.Get<HardCore.Blackboard.Group<HardCore.Blackboard.Text>>("skills");
        // A player without SWAT is taken as connected, so exactly one of the two icons shows.
        bool swat = skills.Contains((HardCore.Blackboard.Text)"SWAT");
        this.swatIcon.SetActive(swat);
        this.connectedIcon.SetActive(!swat);
        this.counter = swat ? "SWAT" : "federalAgents";
        // Fills the count at once instead of waiting for the next event; ProcessEvent never reads
        // the tokens.
        this.ProcessEvent(null, state.state);
    }
    public override void ProcessEvent(string[] tokens, HardCore.Blackboard.Database state) {
        HardCore.Blackboard.Number count = ((HardCore.Blackboard.Query)state["game"]).First().Get<HardCore.Blackboard.Number>(this.counter);
        // A game row lacking the field shows 0; the Number is cast through float to int, so 2.7
        // shows as 2.
        this.countText.text = (count != null ? (int)(float)count : 0).ToString();
    }
}
