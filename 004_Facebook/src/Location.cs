using UnityEngine;

/// <summary>
/// A place on the board. Its children are the parking slots of the vehicles, named after them.
/// </summary>
public class Location : MonoBehaviour
{
    /// <summary>
    /// The slot of the named vehicle. An empty name, or a vehicle with no slot here, gives the
    /// location's centre.
    /// </summary>
    public Transform this[string vehicleName]
    {
        get
        {
            var slot = string.IsNullOrEmpty(vehicleName) ? null : transform.FindChild(vehicleName);
            return slot != null ? slot : transform;
        }
    }
}
