using System;
using System.Collections.Generic;
using System.IO;

namespace HardCore
{
    public static class BuildHelpers
    {
        public static List<PathName> CreateFileList(string pattern)
        {
            return CreateFileList(pattern, FileSearch.Files);
        }

        /// <summary>
        /// Lists what the last segment of the pattern matches in the directory before it; a
        /// missing directory matches nothing.
        /// </summary>
        public static List<PathName> CreateFileList(string pattern, FileSearch fileSearch)
        {
            List<PathName> results = new List<PathName>();
            string dir = Path.GetDirectoryName(pattern);
            // A bare pattern such as *.cs has no directory part, so it is searched in the current
            // directory.
            if (String.IsNullOrEmpty(dir))
            {
                dir = ".";
            }
            if (!Directory.Exists(dir))
            {
                return results;
            }

            // Only the last segment is used as a search pattern; the directory part is taken as it
            // stands.
            if (fileSearch == FileSearch.Directories)
            {
                foreach (var found in Directory.GetDirectories(dir, Path.GetFileName(pattern)))
                {
                    results.Add(new PathName.Dir(found));
                }
            }
            else
            {
                foreach (var found in Directory.GetFiles(dir, Path.GetFileName(pattern)))
                {
                    results.Add(new PathName.File(found));
                }
            }
            return results;
        }
    }
}
