/*
 * Static file-system helpers: a recursive delete that first clears file attributes, a recursive
 * copy that reports each copied file, and a check for files it cannot open for sole read-write
 * use. FindLockedFile expands patterns through BuildHelpers.CreateFileList, and CopyDirectory
 * refuses an existing destination with the nested DirectoryAlreadyExists exception.
 */
using System;
using System.IO;

namespace HardCore
{
    public static class FileSys
    {
        /// <summary>
        /// Deletes the directory and everything below it, read-only files included.
        /// </summary>
        public static void ForceDeleteDirectory(string path)
        {
            if (!Directory.Exists(path))
            {
                return;
            }
            // Directory.Delete fails on read-only files, so every file below path is first reset
            // to Normal attributes.
            foreach (var file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
            {
                File.SetAttributes(file, FileAttributes.Normal);
            }
            Directory.Delete(path, true);
        }

        /// <summary>
        /// Copies the tree at source to a new directory dest, telling progress of each file.
        /// </summary>
        public static void CopyDirectory(string source, string dest, IProgress progress)
        {
            // This check runs at each level of the recursion, so dest must be new; subdirectories
            // are copied before the files at this level, and a throw midway leaves a partial copy
            // behind.
            if (Directory.Exists(dest))
            {
                throw new Exception.DirectoryAlreadyExists("Directory already exists: " + dest);
            }
            Directory.CreateDirectory(dest);
            foreach (var dir in Directory.GetDirectories(source))
            {
                CopyDirectory(dir, Path.Combine(dest, Path.GetFileName(dir)), progress);
            }
            foreach (var file in Directory.GetFiles(source))
            {
                string destFile = Path.Combine(dest, Path.GetFileName(file));
                File.Copy(file, destFile);
                // progress is optional; with null the copy runs without reports.
                if (progress != null)
                {
                    progress.Report(destFile);
                }
            }
        }

        /// <summary>
        /// Returns the first file at or below path (a file, a directory or a pattern) that can't
        /// be opened for sole use, or null when there is none.
        /// </summary>
        public static string FindLockedFile(string path)
        {
            string[] files;
            if (File.Exists(path))
            {
                files = new string[] { path };
            }
            else if (Directory.Exists(path))
            {
                files = Directory.GetFiles(path, "*", SearchOption.AllDirectories);
            }
            else
            {
                files = BuildHelpers.CreateFileList(path).ConvertAll(p => p.FullName).ToArray();
            }

            foreach (var file in files)
            {
                try
                {
                    // Opening read-write with FileShare.None fails if another handle holds the
                    // file, or if the file is read-only or access is denied; the stream is closed
                    // at once.
                    using (new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
                }
                catch (IOException)
                {
                    return file;
                }
                catch (UnauthorizedAccessException)
                {
                    return file;
                }
            }
            return null;
        }

        /// <summary>
        /// Base of the FileSys errors, so callers can catch all of them in one clause.
        /// </summary>
        public class Exception : ApplicationException
        {
            public Exception(string message) : base(message) { }
            public Exception(string message, System.Exception inner) : base(message, inner) { }

            public class DirectoryAlreadyExists : FileSys.Exception
            {
                public DirectoryAlreadyExists(string message) : base(message) { }
                public DirectoryAlreadyExists(string message, System.Exception inner) : base(message, inner) { }
            }
        }
    }
}
