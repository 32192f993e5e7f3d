using UnityEngine;

/*
 * PendingEvent is used to create a GameEvent that's dependent on some other game mechanism, like the timer.
 */
public class UnityGamePendingEvent
{
    public delegate void OnTriggerDelegate(string[] tokens);

    private readonly string triggerEvent;
    private readonly OnTriggerDelegate onTrigger;
    private bool isComplete;

    public UnityGamePendingEvent(string triggerEvent, OnTriggerDelegate onTrigger)
    {
        this.triggerEvent = triggerEvent;
        this.onTrigger = onTrigger;
    }

    public bool IsComplete
    {
        get
        {
            return isComplete;
        }
    }

    public void Event(string[] tokens)
    {
        // Only the first token is matched against the trigger name, and the callback fires once at
        // most; later matches are ignored. The tokens array must hold at least one entry.
        if (!IsComplete && tokens[0] == triggerEvent)
        {
            this.onTrigger(tokens);
            this.isComplete = true;
        }
    }
}
