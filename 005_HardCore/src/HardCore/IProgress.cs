namespace HardCore
{
    /// <summary>
    /// Told of each file as a long file operation (FileSys.CopyDirectory) handles it.
    /// </summary>
    public interface IProgress
    {
        void Report(string path);
    }
}
