using UnityEngine;

/// <summary>
/// The board: finds each street, intersection and landmark Location among its children by name.
/// </summary>
public class LocationManager : MonoBehaviour
{
    /// <summary>
    /// Throws LocationNotFoundException for a name the board doesn't hold.
    /// </summary>
    public Location this[string name]
    {
        get
        {
            foreach (var location in GetComponentsInChildren<Location>(true))
            {
                if (location.name == name)
                {
                    return location;
                }
            }

            throw new LocationNotFoundException(name);
        }
    }
}
