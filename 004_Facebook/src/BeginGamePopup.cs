/*
 * On each enable, looks up the current player's police character id in the game-state blackboard
 * and shows its draggable and portrait sprites. If the player or character row is missing, the
 * images keep their previous sprites.
 */
using UnityEngine;
using UnityEngine.UI;

public class BeginGamePopup : MonoBehaviour {
	[SerializeField] private Image m_dragImage;
	[SerializeField] private Image m_portraitImage;
	private void OnEnable() {
		try {
			var playerRow = ((HardCore.Blackboard.Query)UI.Instance.GameState.CurrentState.state["game"]).First().Get<HardCore.Blackboard.Row>("currentPlayer");
			if (playerRow != null) {
				var characterRow = playerRow.Get<HardCore.Blackboard.Row>("police");
				if (characterRow != null) {
					string policeId = characterRow.Get<HardCore.Blackboard.Text>("id");
					var dragSprite = UI.Instance.Assets.GetDraggableBobbleHeadSprite(policeId);
					var portraitSprite = UI.Instance.Assets.GetActivePlayerSprite(policeId);
					m_dragImage.sprite = dragSprite;
					m_portraitImage.sprite = portraitSprite;
				}
			}
		} catch (System.Exception ex) {
			HardCore.Debug.Error($"Exception thrown trying to enable BeginGamePopup: { ex.Message }");
		}
	}
}
