/*
 * Panel for the active player. It shows the police id as the name and picks the portrait sprite
 * from it. It also builds three skill widgets from the cached player row and passes event tokens
 * on to each of them. After building, it turns on the donut-or-skill highlight when the gameplay
 * screen allows committing or uncommitting a donut, committing a SWAT team, or a CONNECTED action
 * on a current emergency.
 */
using GaldaTec.RulesEngine;
using HardCore.Blackboard;
using Text = HardCore.Blackboard.Text;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CurrentPlayerWidget : AbstractPlayerWidget
{
    [SerializeField]
    private GameObject donutOrSkillHighlight = null;
    [SerializeField]
    private UnityEngine.UI.Text nameText = null;
    [SerializeField]
    private PlayerSkillWidget investigateWidget = null;
    [SerializeField]
    private PlayerSkillWidget arrestWidget = null;
    [SerializeField]
    private PlayerSkillWidget emergencyWidget = null;

    //--------------------------------------------------------------------------
    // ABSTRACT METHODS
    //--------------------------------------------------------------------------
    protected override void OnCreate(GameState state, Row playerInfo)
    {
        // Reads from cachedPlayerInfo, which the base Create sets before calling this method.
        Row police = cachedPlayerInfo.Get<Row>("police");
        string id = police.Get<Text>("id");
        nameText.text = id;
        portraitImage.sprite = UI.Instance.Assets.GetActivePlayerSprite(id);
        investigateWidget.Create(state, cachedPlayerInfo);
        arrestWidget.Create(state, cachedPlayerInfo);
        emergencyWidget.Create(state, cachedPlayerInfo);

        TryHighlightDonutAndSkill(state);
    }

    protected override void OnProcessEvent(string[] tokens, Database state)
    {
        investigateWidget.ProcessEvent(tokens, state);
        arrestWidget.ProcessEvent(tokens, state);
        emergencyWidget.ProcessEvent(tokens, state);
    }

    /// <summary>
    /// Sets the highlight on or off each time it runs, so a stale highlight is cleared.
    /// </summary>
    private void TryHighlightDonutAndSkill(GameState state)
    {
        GameplayScreen gameplayScreen = UI.Instance.GameplayScreen;

        var isDonutOrSkillPossible = false;

        // The COMMIT_SWAT_TEAM check calls PleaseMayI without the state argument, unlike the donut
        // checks.
        if (gameplayScreen.PleaseMayI("COMMIT_DONUT", state) || gameplayScreen.PleaseMayI("UNCOMMIT_DONUT", state) ||
            gameplayScreen.PleaseMayI("COMMIT_SWAT_TEAM"))
        {
            isDonutOrSkillPossible = true;
        }

        if (!isDonutOrSkillPossible)
        {
            // This runs only when no donut or SWAT action was allowed. It checks each current
            // emergency for a CONNECTED action built from that emergency card's index, and the
            // first allowed one is enough.
            List<Row> currentEmergencies = state.state["currentEmergencies"].Get();
            foreach (var emergency in currentEmergencies)
            {
                string connectedAction = "CONNECTED\\" + (int)emergency.Get<Row>("card").Get<Number>("index");
                if (gameplayScreen.PleaseMayI(connectedAction, state))
                {
                    isDonutOrSkillPossible = true;
                    break;
                }
            }
        }

        donutOrSkillHighlight.SetActive(isDonutOrSkillPossible);
    }
}
