namespace Precinct
{
	/// <summary>
	/// Team numbers as GameplayScreen.MyTeam holds them: None (-1) plays every seat, and seats are
	/// numbered from 1, the first being the host's.
	/// </summary>
	public enum Team : int
	{
		None = -1,
		Police = 1,
	}
}
