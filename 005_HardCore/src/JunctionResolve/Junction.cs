/*
 * Rewrites a path so that each junction point along it is replaced by its target, keeping the part
 * of the path that lay below the junction.
 */
using System;
using System.IO;
using Monitor.Core.Utilities;

namespace JunctionResolve
{
    public class Junction
    {
        public static string ResolveTargets(string path)
        {
            string tracePath = path;
            string returnPath = path;
            string clippedPath = String.Empty;
            // A path with invalid characters is returned unchanged.
            if (path.IndexOfAny(Path.GetInvalidPathChars()) < 0)
            {
                try
                {
                    // Climbs one level at a time and moves the removed tail into clippedPath. It
                    // restarts from each junction's target, so junctions inside targets are
                    // resolved too. Example: if "C:\j" targets "D:\t", then "C:\j\sub\f.txt"
                    // climbs to "C:\j", jumps to "D:\t", climbs to "D:\" and ends as
                    // "D:\t\sub\f.txt" once GetDirectoryName returns null at the root.
                    do
                    {
                        if (JunctionPoint.Exists(tracePath))
                        {
                            returnPath = tracePath = JunctionPoint.GetTarget(tracePath);
                        }
                        else
                        {
                            tracePath = Path.GetDirectoryName(tracePath);
                            if (tracePath != null)
                            {
                                clippedPath = returnPath.Substring(tracePath.Length) + clippedPath;
                                returnPath = tracePath;
                            }
                        }
                    }
                    while (tracePath != null);
                }
                catch (ArgumentException)
                {
                    // Sometimes you can get a weird path string which is invalid, ignore this file.
                }
            }
            // After an ArgumentException, the partly resolved prefix and the tail collected so far
            // are still joined and returned.
            return returnPath + clippedPath;
        }
    }
}
