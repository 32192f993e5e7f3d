/*
 * Toggles one evidence slot's found marker; a clue matches it only when title and index both
 * agree.
 */
using UnityEngine;

public class EvidenceCardWidget : MonoBehaviour {

	[SerializeField] private int index;
    [SerializeField] private GameObject foundObject;
    [SerializeField] private string title = string.Empty;

    public void SetActive(bool state) {
        foundObject.SetActive(state);
    }

    public bool Equals(string title, int index) {
        return this.title == title && this.index == index;
    }
}
