/*
 * Adds junction-point checks to HardCore directory paths. IsJunction tests one directory.
 * FindJunctions walks a directory tree depth first and collects junctions without descending into
 * them; a missing directory yields an empty list.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Monitor.Core.Utilities;

namespace Public.Extensions.HardCore
{
    public static class PathName
    {
        public static Boolean IsJunction(this global::HardCore.PathName.Dir dir)
        {
            return JunctionPoint.Exists(dir.FullName);
        }

        public static List<global::HardCore.PathName.Dir> FindJunctions(this global::HardCore.PathName.Dir dir)
        {
            List<global::HardCore.PathName.Dir> results = new List<global::HardCore.PathName.Dir>();

            if (Directory.Exists(dir.FullName))
            {
                // A junction is returned as is and not traversed, so the contents behind it are
                // not searched.
                if (JunctionPoint.Exists(dir.FullName))
                {
                    results.Add(dir);
                }
                else
                {
                    List<global::HardCore.PathName.Dir> childDirs = dir.GetDirectories();
                    foreach (var childDir in childDirs)
                    {
                        results.AddRange(FindJunctions(childDir));
                    }
                }
            }

            return results;
        }
    }
}
