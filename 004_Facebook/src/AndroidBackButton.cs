/*
 * Fires an inspector-assigned UnityEvent on the frame Escape goes down (the Android back key);
 * InvokeEvent can also be called directly.
 */
using UnityEngine;
using UnityEngine.Events;

public class AndroidBackButton : MonoBehaviour
{
    [SerializeField]
    private UnityEvent onBackButton;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            InvokeEvent();
        }
    }

    public void InvokeEvent()
    {
        if (onBackButton != null)
        {
            onBackButton.Invoke();
        }
    }
}
