using UnityEngine;

/// <summary>
/// OfficerIconDragEnd exists only as a callback target and does nothing.
/// </summary>
public class OfficerAssistanceHandler : MonoBehaviour
{    
    /// <summary>
    /// Callback function trigger from the draggable officer token when dragging stops
    /// </summary>
    public void OfficerIconDragEnd()
    {
        
    }
}
