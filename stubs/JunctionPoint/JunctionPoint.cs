// Stand-in for Monitor.Core.Utilities.JunctionPoint, the outside Windows (NTFS junction) helper that
// 005_HardCore's Junction.cs and Public/Extensions/HardCore/PathName.cs call. Here a directory
// symbolic link is the junction, read from this file system.
using System.IO;

namespace Monitor.Core.Utilities
{
    public static class JunctionPoint
    {
        // True when path is a directory reached through a symbolic link.
        public static bool Exists(string path)
        {
            return Directory.Exists(path) && new DirectoryInfo(path).LinkTarget != null;
        }

        // The full path the link at path points to (a relative target is taken from the link's directory).
        public static string GetTarget(string path)
        {
            string target = new DirectoryInfo(path).LinkTarget;
            return target == null ? null : Path.GetFullPath(target, Path.GetDirectoryName(Path.GetFullPath(path)));
        }
    }
}
