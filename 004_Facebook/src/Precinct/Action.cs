namespace Precinct
{
	/// <summary>
	/// Names of the commands that the scene scripts send by name.
	/// </summary>
	public static class Action
	{
		public const string BEGIN_GAME = "BEGIN_GAME";
	}
}
