using UnityEngine;

public class PulseScale : MonoBehaviour 
{
    bool pulsing = false;

	// Use this for initialization
	void Start () 
    {
	
	}

    public void SetPulsing(bool pulsing)
    {
        this.pulsing = pulsing;
    }
	
	// Update is called once per frame
	void Update () 
    {
        float amt = 1.0f;

        // When pulsing, the scale swings between 1.25 and 1.75, with a period of 2π/4, about 1.57
        // s. Otherwise it is held at 1.
        if (pulsing)
            amt = 1.5f + Mathf.Sin(Time.time * 4.0f) * 0.25f;

        transform.localScale = new Vector3(amt, amt, amt);
	}
}
