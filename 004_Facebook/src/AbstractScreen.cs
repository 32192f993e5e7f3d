/*
 * Base screen whose visibility is its GameObject's active state in the hierarchy.
 */
using UnityEngine;

public abstract class AbstractScreen : MonoBehaviour {
    public bool isActive {
        get {
            return gameObject.activeInHierarchy;
        }
    }

    public void SetActive(bool state)
    {
        gameObject.SetActive(state);
    }
}
