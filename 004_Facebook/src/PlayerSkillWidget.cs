/// <summary>
/// Shows one of a player's skill values, chosen by skillId. The upgraded indicator is used when the
/// value is above the base value in the player's police row, otherwise the normal one. Create reads
/// the value for the given player through Precinct.Helpers.GetPlayerSkill. ProcessEvent instead
/// reads the raw skill_ field of the game's current player, and does nothing if that player has no
/// police row.
/// </summary>
public class PlayerSkillWidget : AbstractSkillWidget {
    [UnityEngine.SerializeField]
    private PlayerSkillWidget.SkillIndicator normalSkillIndicator;
    [UnityEngine.SerializeField]
    private PlayerSkillWidget.SkillIndicator upgradedSkillIndicator;
    /// <summary>
    /// Used as the field name on the police row and, with the prefix "skill_", as the field name on
    /// the player row: a skillId of "a" reads police "a" and player "skill_a".
    /// </summary>
    [UnityEngine.SerializeField]
    private string skillId = string.Empty;
    public override void Create(GaldaTec.RulesEngine.GameState state, HardCore.Blackboard.Row playerInfo) {
        HardCore.Blackboard.Row police = playerInfo.Get<HardCore.Blackboard.Row>("police");
        int baseSkill = (int)police.Get<HardCore.Blackboard.Number>(this.skillId);
        int playerSkill = Precinct.Helpers.GetPlayerSkill(playerInfo, "skill_" + this.skillId);
        // For example, base 2 and player skill 3 show 3 on the upgraded indicator; a skill of 2
        // shows 2 on the normal one.
        if (playerSkill > baseSkill) {
            this.upgradedSkillIndicator.SetCount(playerSkill);
            this.upgradedSkillIndicator.SetActive(true);
            this.normalSkillIndicator.SetActive(false);
        } else {
            this.normalSkillIndicator.SetCount(playerSkill);
            this.normalSkillIndicator.SetActive(true);
            this.upgradedSkillIndicator.SetActive(false);
        }
    }
    public override void ProcessEvent(string[] tokens, HardCore.Blackboard.Database state) {
        // The values are refreshed from the current player in the database, whichever player was
        // passed to Create.
        HardCore.Blackboard.Row currentPlayer = ((HardCore.Blackboard.Query)state["game"]).First().Get<HardCore.Blackboard.Row>("currentPlayer");
        HardCore.Blackboard.Row police = currentPlayer.Get<HardCore.Blackboard.Row>("police");
        if (!object.ReferenceEquals(police, null)) {
            int baseSkill = (int)police.Get<HardCore.Blackboard.Number>(this.skillId);
            // The field is read directly here, whereas Create goes through GetPlayerSkill.
            int skill = (int)currentPlayer.Get<HardCore.Blackboard.Number>("skill_" + this.skillId);
            if (skill > baseSkill) {
                this.upgradedSkillIndicator.SetCount(skill);
                this.upgradedSkillIndicator.SetActive(true);
                this.normalSkillIndicator.SetActive(false);
            } else {
                this.normalSkillIndicator.SetCount(skill);
                this.normalSkillIndicator.SetActive(true);
                this.upgradedSkillIndicator.SetActive(false);
            }
        }
    }
    /// <summary>
    /// Pairs a root object with its count text, so both can be set in the inspector and toggled
    /// together.
    /// </summary>
    [System.Serializable]
    public class SkillIndicator {
        [UnityEngine.SerializeField]
        private UnityEngine.GameObject gameObject;
        [UnityEngine.SerializeField]
        private UnityEngine.UI.Text skillCountText;
        public void SetActive(bool state) {
            this.gameObject.SetActive(state);
        }
        public void SetCount(int count) {
            this.skillCountText.text = count.ToString();
        }
    }
}
