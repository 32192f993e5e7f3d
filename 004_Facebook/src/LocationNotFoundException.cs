using System;

/// <summary>
/// The board has no location of that name.
/// </summary>
public class LocationNotFoundException : Exception
{
    public LocationNotFoundException(string name) : base("No location named '" + name + "' on the board.") { }
}
