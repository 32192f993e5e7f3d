/*
 * Switches the frontend to nextScreen once this object has stayed enabled for timeOnScreen
 * seconds.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChangeScreenAfterTime : MonoBehaviour {

    public float timeOnScreen;
    public GameObject nextScreen;
    public FEScreenMan FEScreenMan;

    private float changeTime;

    void Start () {
		
	}

    void OnEnable()
    {
        // Set in OnEnable, so the timer restarts every time the screen is shown again.
        changeTime = Time.time + timeOnScreen;
    }

    void Update()
    {
        if (Time.time > changeTime)
            FEScreenMan.SetScreen(nextScreen);
    }
}
