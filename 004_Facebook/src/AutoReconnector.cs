/*
 * Calls the frontend flow manager's ForceReconnect once every PERIOD seconds while enabled, and
 * lets the player quit instead.
 */
using UnityEngine;

using UnityEngine.UI;

using HardCore.Blackboard;
using Precinct;

public class AutoReconnector : MonoBehaviour
{
    public float PERIOD;

    private FlowMan FlowMan;
    private float retryTime;
    void Awake()
    {
        // Fetched in Awake so that it is ready before the first Update calls ForceReconnect.
        FlowMan = GameObject.Find("FrontendScreenMan").GetComponent<FlowMan>();
    }

    void Start()
    {
    }

	void Update()
    {
        if (Time.time > retryTime)
        {
            retryTime = Time.time + PERIOD;
            FlowMan.ForceReconnect();
        }
	}

    // Respond to changes of state here

    private void OnActivate()
    {
        // A negative time makes the very next Update reconnect at once rather than waiting a full
        // PERIOD.
        retryTime = -1;
    }


    // Respond to UI events here

    public void ClickQuit()
    {
        FlowMan.ExitGame();
    }
}
