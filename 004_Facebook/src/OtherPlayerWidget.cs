/*
 * Shows a non-local player, setting its portrait sprite from the police ID in the cached player
 * info.
 */
using UnityEngine;
using HardCore.Blackboard;
using GaldaTec;
using GaldaTec.RulesEngine;

public class OtherPlayerWidget : AbstractPlayerWidget {

	/////////////////////////////
	// NON PUBLIC METHODS
	/////////////////////////////

	protected override void OnCreate(GameState state, Row playerInfo) {
		Row policeInfo = cachedPlayerInfo.Get<Row>("police");
		string policeId = policeInfo.Get<Text>("id");
		portraitImage.sprite = UI.Instance.Assets.GetActivePlayerSprite( policeId );
	}
	
	/// <summary>
	/// Empty override, so events leave other-player widgets unchanged.
	/// </summary>
	protected override void OnProcessEvent( string[] tokens, Database state ) {
	}
}
