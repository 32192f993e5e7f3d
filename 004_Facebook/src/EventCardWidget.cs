/*
 * Picks and spawns one of three card prefabs under this object from a row's type and special
 * fields, keeping at most one spawned card at a time: every Show call destroys the previous card
 * before creating the next. Emergency cards also get the game state and the circumstance flag;
 * memo and incident cards get only the row.
 */
using UnityEngine;
using HardCore.Blackboard;

public class EventCardWidget : MonoBehaviour {
    public EventCardEmergencyWidget EmergencyCard;
    public EventCardIncidentWidget IncidentCard;
    public EventCardMemorandumWidget MemorandumCard;

    private GameObject eventCard = null;

    public GameObject Show(GaldaTec.RulesEngine.GameState gameState, Row card) {
        // Defaults to showing a known circumstance.
        return Show(gameState, card, true);
    }

    public GameObject Show(GaldaTec.RulesEngine.GameState gameState, Row card, bool showCircumstanceIfKnown) {
        Hide();

        string type = (string)card.Get<Text>("type");
        // Any other type uses the emergency layout.
        if (type == "special") {
            // Special cards aren't visualy the same (what a surprise)
            Text special = card.Get<Text>("special");
            if (UI.Instance.Assets.CardIsMemo((string)special)) {
                eventCard = Instantiate(MemorandumCard.gameObject);
                EventCardMemorandumWidget widget = eventCard.GetComponent<EventCardMemorandumWidget>();
                widget.SetInfo(card);
            }
            else if (UI.Instance.Assets.CardIsIncident((string)special)) {
                eventCard = Instantiate(IncidentCard.gameObject);
                EventCardIncidentWidget widget = eventCard.GetComponent<EventCardIncidentWidget>();
                widget.SetInfo(card);
            }
            else {
                // Here eventCard is still null from Hide, so null is returned and nothing is
                // parented.
                Debug.LogWarning("could not create event card");
            }
        }
        else {
            // Emergency cards are similar but have slightly different content
            eventCard = Instantiate(EmergencyCard.gameObject);
            EventCardEmergencyWidget widget = eventCard.GetComponent<EventCardEmergencyWidget>();
            widget.SetInfo(gameState, card, showCircumstanceIfKnown);
        }

        if(eventCard != null) {
            // Passing false keeps the prefab's local position and scale instead of its world
            // placement.
            eventCard.transform.SetParent(transform, false);
        }

        return eventCard;
    }
    
    public void Hide() {
        if(eventCard != null) {
            Destroy(eventCard);
            eventCard = null;
        }
    }

	// Use this for initialization
	void Awake () {
	}

    // Use this for initialization
    void Start() {
    }

    // Update is called once per frame
    void Update() {
    }
}
