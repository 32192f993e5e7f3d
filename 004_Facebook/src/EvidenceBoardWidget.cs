/*
 * Shows which evidence cards have been found by matching the game row's cluesFound entries against
 * each card's title and index. Enabling the board clears the new-evidence highlight, and disabling
 * it collapses the drag tab and re-enables dragging so the next opening starts fresh.
 */
using System.Collections.Generic;
using UnityEngine;
using HardCore.Blackboard;

public class EvidenceBoardWidget : MonoBehaviour {
    [SerializeField] private EvidenceCardWidget[] evidenceCards;
    [SerializeField] private EvidenceDragTab dragTab;
    [SerializeField] private GameObject newEvidenceHighlight;

    void OnEnable() {
        // Disable the new evidence text
        HighlightNewEvidence(false);
    }

    void OnDisable() {
        // Collapse the dragTab again, but don't animate it
        dragTab.Collapse();
        // Undoes any DisableDrag left from the last opening.
        EnableDrag();
    }

    public void Create(Row game) {
        Group<Row> cluesFound = game.Get<Group<Row>>("cluesFound");
        if (cluesFound != null) {
            List<Row> castCluesFound = (List<Row>)cluesFound;
            // Each card is hidden first and shown only if some clue matches both title and index;
            // a missing group hides them all.
            foreach (EvidenceCardWidget card in evidenceCards) {
                card.SetActive(false);

                foreach (Row cardInfo in castCluesFound) {
                    string cardName = (string)cardInfo.Get<Text>("title");
                    int index = (int)(float)cardInfo.Get<Number>("index");

                    if (card.Equals(cardName, index)) {
                        card.SetActive(true);
                        break;
                    }
                }
            }
        }
        else {
            foreach (EvidenceCardWidget card in evidenceCards) {
                card.SetActive(false);
            }
        }
    }

    public void HighlightNewEvidence(bool state) {
        newEvidenceHighlight.SetActive(state);
    }
	
    public void EnableDrag() {
        dragTab.Enable();
    }

    public void DisableDrag() {
        dragTab.Disable();
    }
}
