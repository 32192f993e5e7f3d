namespace HardCore.Blackboard
{
	// These names are only imported by using aliases of the game's dialogs
	// (AllocateResourcesDialog, CityKnowledgeDialog); nothing uses a member of them.
	public static class Array { }
	public static class ReadRow { }
	public static class ReadGroup { }
	public static class ReadBoard { }
}
