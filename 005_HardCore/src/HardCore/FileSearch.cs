namespace HardCore
{
    /// <summary>
    /// What BuildHelpers.CreateFileList lists: the files or the directories a pattern matches.
    /// </summary>
    public enum FileSearch
    {
        Files,
        Directories
    }
}
