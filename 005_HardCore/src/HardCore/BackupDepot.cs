/*
 * Keeps a per-process backup store next to each registered source root, and copies or moves files
 * into it before they are changed. AddBackupDirectory registers a source root with relative
 * subdirectories and creates `<root>.HC.BACKUP/<processName>/Recent`. Before that, it rotates any
 * non-empty earlier Recent into numbered Older. folders and starts a HistoryCleaner thread that
 * prunes old history. Backup then maps each source path through FindBackup to the matching
 * BackupRoot, which yields its destination under Recent. Roots must be registered before Backup is
 * called, and paths under no registered directory are only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace HardCore
{
    public class BackupDepot
    {
        /// <summary>
        /// Prefix of the history folders. Rotation appends a number to it, so Recent becomes
        /// Older.1 and each older set moves up by one.
        /// </summary>
        const string HistoryString = "Older.";
        /// <summary>
        /// Number of history folders to keep. The cleaner is given HistorySize + 1, so folders
        /// numbered 6 and higher are deleted.
        /// </summary>
        const int HistorySize = 5;

        /// <summary>
        /// Names the per-process subfolder inside each .HC.BACKUP folder, so processes backing up
        /// the same root keep separate Recent and history sets.
        /// </summary>
        string processName;
        /// <summary>
        /// Registered source roots. AddBackupDirectory rejects any new root that contains, or is
        /// contained by, one already in this list.
        /// </summary>
        List<BackupRoot> backupRoots = new List<BackupRoot>();
        /// <summary>
        /// One cleaner for each new root, kept so the finalizer can join their threads.
        /// </summary>
        List<HistoryCleaner> historyCleaners = new List<HistoryCleaner>();

        public BackupDepot(string processName)
        {
            this.processName = processName;
        }

        /// <summary>
        /// Runs on the finalizer thread and blocks it until every cleaner thread started by
        /// AddBackupDirectory has ended.
        /// </summary>
        ~BackupDepot()
        {
            foreach (var cleaner in historyCleaners)
            {
                cleaner.WaitOn();
            }
        }

        /// <summary>
        /// Registers relativeBackupDir under sourceRoot. A root already registered only gains the
        /// extra directory and keeps its current Recent. A new root that nests with an existing one
        /// throws RootDirectoryOverlap, and a missing source directory throws InvalidRootDirectory.
        /// </summary>
        public void AddBackupDirectory(PathName.Dir sourceRoot, PathName.Dir relativeBackupDir)
        {
            if (!Directory.Exists(sourceRoot.FullName))
            {
                throw new Exception.InvalidRootDirectory("Invalid backup source directory: " + sourceRoot);
            }

            foreach (var backupRoot in this.backupRoots)
            {
                // Same root: there is no rotation and no new folders, only another relative
                // directory to back up.
                if (backupRoot.SourceRoot.Equals(sourceRoot))
                {
                    backupRoot.AddBackupDir(relativeBackupDir);
                    Debug.Log(HardCore.Base.Channel.BackupDepot, Debug.Level.Verbose, "Add backup dir " + relativeBackupDir + " for existing root " + backupRoot.SourceRoot);
                    return;
                }
                else if (backupRoot.SourceRoot.StartsWith(sourceRoot))
                {
                    throw new Exception.RootDirectoryOverlap("New source root " + sourceRoot + " is a parent of existing source root " + backupRoot.SourceRoot);
                }
                else if (sourceRoot.StartsWith(backupRoot.SourceRoot))
                {
                    throw new Exception.RootDirectoryOverlap("Existing source root " + backupRoot.SourceRoot + " is a parent of new source root " + sourceRoot);
                }
            }

            try
            {
                // The store is a sibling of the source root, e.g. root D:\Proj gives
                // D:\Proj.HC.BACKUP.
                PathName.Dir processBackupDir = new PathName.Dir(sourceRoot.FullName + ".HC.BACKUP");
                if (!Directory.Exists(processBackupDir.FullName))
                {
                    Directory.CreateDirectory(processBackupDir.FullName);
                }
                
                processBackupDir += new PathName.Dir(processName);
                if (!Directory.Exists(processBackupDir.FullName))
                {
                    Directory.CreateDirectory(processBackupDir.FullName);
                }

                Debug.Log(HardCore.Base.Channel.BackupDepot, Debug.Level.Verbose, "Creating backup root " + processBackupDir + " for new root " + sourceRoot + " and dir " + relativeBackupDir);

                PathName.Dir recentBackupDir = processBackupDir + new PathName.Dir("Recent");
                if (Directory.Exists(recentBackupDir.FullName))
                {
                    // Only a Recent that holds files is kept as history. An empty one, even with
                    // subfolders, is deleted instead.
                    String[] files = Directory.GetFiles(recentBackupDir.FullName, "*.*", SearchOption.AllDirectories);
                    if (files.Length > 0)
                    {
                        int shiftIndex = 1;

                        // Finds the first missing Older.N. For example, with Older.1 and Older.2
                        // present, shiftIndex ends at 3.
                        while (Directory.Exists((processBackupDir + new PathName.Dir(HistoryString + shiftIndex)).FullName))
                        {
                            ++shiftIndex;
                        }

                        // Moves from the highest index down so each target name is free. With
                        // shiftIndex 3 this does Older.2 -> Older.3, then Older.1 -> Older.2, then
                        // i = 0 moves Recent -> Older.1.
                        for (int i = shiftIndex - 1; i >= 0; --i)
                        {
                            var currentDir = processBackupDir + new PathName.Dir(i > 0 ? HistoryString + i : "Recent");
                            var shiftedDir = processBackupDir + new PathName.Dir(HistoryString + (i + 1));

                            Debug.Log(HardCore.Base.Channel.BackupDepot, Debug.Level.Verbose, "Shifting backup directory for " + processBackupDir + " :: " + i + " -> " + (i + 1));

                            Directory.Move(currentDir.FullName, shiftedDir.FullName);
                        }
                    }
                    else
                    {
                        FileSys.ForceDeleteDirectory(recentBackupDir.FullName);
                    }
                }

                Debug.Log(HardCore.Base.Channel.BackupDepot, Debug.Level.Verbose, "Creating backup dest root " + recentBackupDir);
                // Recent was either moved or deleted above, so each new root starts with an empty
                // Recent.
                Directory.CreateDirectory(recentBackupDir.FullName);

                this.backupRoots.Add(new BackupRoot(sourceRoot, recentBackupDir, relativeBackupDir));
                // The cleaner is created after the rotation so it sees the shifted names. Its
                // thread starts at once and removes Older.6 and above.
                this.historyCleaners.Add(new HistoryCleaner(processBackupDir, HistorySize + 1));
            }
            catch (UnauthorizedAccessException ex)
            {
                // Access denials while creating or moving the store folders are rethrown as
                // BackupDirectoriesLocked, with the original kept as the inner exception.
                throw new HardCore.BackupDepot.Exception.BackupDirectoriesLocked("Failed to move backup directories for " + sourceRoot + "\n" + ex.ToString(), ex);
            }
        }

        public void Backup(PathName pathname, BackupAction backupAction)
        {
            this.Backup(pathname, backupAction, null);
        }

        /// <summary>
        /// Backs up a file, a directory or a pattern. A file or directory must exist, else
        /// BackupSourceNotFound is thrown; a pattern is expanded into its matches and may yield
        /// none. Each source is mapped through FindBackup, its destination parent is created, and
        /// it is then copied or moved according to backupAction.
        /// </summary>
        public void Backup(PathName pathname, BackupAction backupAction, IProgress progress)
        {
            List<PathName> backupSources = new List<PathName>();
            if (pathname is PathName.File)
            {
                if (File.Exists(pathname.FullName))
                {
                    backupSources.Add(pathname);
                }
                else
                {
                    throw new Exception.BackupSourceNotFound("HardCore.BackupDepot.Backup -> File not found: " + pathname);
                }
            }
            else if (pathname is PathName.Dir)
            {
                if (Directory.Exists(pathname.FullName))
                {
                    backupSources.Add(pathname);
                }
                else
                {
                    throw new Exception.BackupSourceNotFound("HardCore.BackupDepot.Backup -> Directory not found: " + pathname);
                }
            }
            else if (pathname is PathName.Pattern)
            {
                // Pattern matches are taken as they come, with no existence check here.
                backupSources.AddRange(BuildHelpers.CreateFileList(pathname.FullName));
            }

            foreach (var currentSource in backupSources)
            {
                // Null when the source lies under no registered root or relative directory; such
                // sources are only logged.
                PathName currentDest = this.FindBackup(currentSource);
                if (currentDest != null)
                {
                    Debug.Log(HardCore.Base.Channel.BackupDepot, "Backup: " + currentSource + " -> " + currentDest + " with parent " + currentDest.Parent);

                    // Creates the intermediate folders under Recent, because both the copy and the
                    // move need the destination parent to exist.
                    if (!Directory.Exists(currentDest.Parent.FullName))
                    {
                        Directory.CreateDirectory(currentDest.Parent.FullName);
                    }

                    switch (backupAction)
                    {
                        case BackupAction.Copy:
                            try
                            {
                                if (currentSource is PathName.Dir)
                                {
                                    FileSys.CopyDirectory(currentSource.FullName, currentDest.FullName, progress);
                                }
                                else if (currentSource is PathName.File)
                                {
                                    // An existing copy is kept. Within one Recent, the first
                                    // version saved of a file therefore wins, and later Copy calls
                                    // do not replace it.
                                    if (!File.Exists(currentDest.FullName))
                                    {
                                        File.Copy(currentSource.FullName, currentDest.FullName);
                                    }
                                }
                            }
                            catch (FileSys.Exception.DirectoryAlreadyExists)
                            {
                                // A directory copied onto an existing destination counts as
                                // already backed up, not as an error.
                                Debug.Log(HardCore.Base.Channel.BackupDepot, "Copy skipped: dest " + currentDest + " already exists");
                            }

                            break;
                        case (BackupAction.Move):

                            try
                            {
                                if (currentSource is PathName.Dir)
                                {
                                    System.IO.Directory.Move(currentSource.FullName, currentDest.FullName);
                                }
                                else if (currentSource is PathName.File)
                                {
                                    System.IO.File.Move(currentSource.FullName, currentDest.FullName);
                                }
                            }
                            catch (IOException)
                            {
                                // Every IOException from the move, such as one for an existing
                                // destination, is rethrown as MoveDestAlreadyExists.
                                throw new BackupDepot.Exception.MoveDestAlreadyExists("HardCore.BackupDepot.Backup -> Move failed: dest " + currentDest + " already exists.");
                            }
                            catch (UnauthorizedAccessException ex)
                            {
                                // Searches under the original pathname argument, not just the
                                // current source, for a locked file. If none is found, the whole
                                // pathname is reported.
                                String lockedFile = FileSys.FindLockedFile(pathname.FullName);
                                PathName causingPath = null == lockedFile ? pathname : new PathName.File(lockedFile);

                                throw new BackupDepot.Exception.BackupSourceLocked(causingPath, "Backup(Move) failed: Access to the path " + causingPath.FullName + " is denied.", ex);
                            }

                            break;
                    }
                }
                else
                {
                    Debug.Log(HardCore.Base.Channel.BackupDepot, "HardCore.BackupDepot.Backup -> Warning: File or directory " + pathname + " not backed up; could not find backup directory mapping!");
                }
            }
        }

        /// <summary>
        /// Returns the destination under the first root whose SourceRoot prefixes pathname, or
        /// null. The remainder after the root is handed to that root's BackupRoot, so root D:\Proj
        /// with relative dir Data maps D:\Proj\Data\a.txt to Recent plus Data\a.txt.
        /// </summary>
        PathName FindBackup(PathName pathname)
        {
            foreach (var backupRoot in this.backupRoots)
            {
                if (pathname.StartsWith(backupRoot.SourceRoot))
                {
                    var rootToName = pathname.Substring(backupRoot.SourceRoot.Length);
                    Debug.Log(HardCore.Base.Channel.BackupDepot, "Found backup root " + backupRoot.SourceRoot + " for " + pathname);
                    return backupRoot.FindBackup(rootToName);
                }
            }

            return null;
        }

        /// <summary>
        /// Base of all errors the depot throws, so callers can catch them as one type. The nested
        /// classes only name the case, and BackupSourceLocked also carries the path that caused it.
        /// </summary>
        public class Exception : System.ApplicationException
        {
            public Exception(string message) : base(message) { }
            public Exception(string message, System.Exception inner) : base(message, inner) { }
            public class InvalidRootDirectory : HardCore.BackupDepot.Exception
            {
                public InvalidRootDirectory(string message) : base(message) { }
                public InvalidRootDirectory(string message, System.Exception inner) : base(message, inner) { }
            }

            public class RootDirectoryOverlap : HardCore.BackupDepot.Exception
            {
                public RootDirectoryOverlap(string message) : base(message) { }
                public RootDirectoryOverlap(string message, System.Exception inner) : base(message, inner) { }
            }

            public class BackupDirectoriesLocked : HardCore.BackupDepot.Exception
            {
                public BackupDirectoriesLocked(string message) : base(message) { }
                public BackupDirectoriesLocked(string message, System.Exception inner) : base(message, inner) { }
            }

            public class BackupSourceNotFound : HardCore.BackupDepot.Exception
            {
                public BackupSourceNotFound(string message) : base(message) { }
                public BackupSourceNotFound(string message, System.Exception inner) : base(message, inner) { }
            }

            public class BackupSourceLocked : HardCore.BackupDepot.Exception
            {
                private PathName pathname;

                public BackupSourceLocked(PathName pathname, string message) : this(pathname, message, null) { }
                public BackupSourceLocked(PathName pathname, string message, System.Exception inner) : base(message, inner) { this.pathname = pathname; }

                public PathName Pathname
                {
                    get { return this.pathname; }
                }
            }

            public class MoveDestAlreadyExists : HardCore.BackupDepot.Exception
            {
                public MoveDestAlreadyExists(string message) : base(message) { }
                public MoveDestAlreadyExists(string message, System.Exception inner) : base(message, inner) { }
             }
        }

        /// <summary>
        /// One registered source root, its Recent folder, and the relative directories under the
        /// root that are backed up.
        /// </summary>
        class BackupRoot
        {
            PathName.Dir sourceRoot;
            PathName.Dir destRoot;
            List<PathName.Dir> backupDirs = new List<PathName.Dir>();

            public BackupRoot(PathName.Dir sourceRoot, PathName.Dir destRoot, PathName.Dir relativeBackupDir)
            {
                this.sourceRoot = sourceRoot;
                this.destRoot = destRoot;
                this.AddBackupDir(relativeBackupDir);
            }

            public void AddBackupDir(PathName.Dir rootToDir)
            {
                this.backupDirs.Add(rootToDir);
            }

            /// <summary>
            /// rootToName is relative to the source root. It maps to the same relative path under
            /// destRoot if it lies in any registered directory, and to null otherwise.
            /// </summary>
            public PathName FindBackup(PathName rootToName)
            {
                foreach (var backupDir in this.backupDirs)
                {
                    if (rootToName.StartsWith(backupDir))
                    {
                        return this.destRoot + rootToName;
                    }
                }

                return null;
            }

            public PathName.Dir SourceRoot
            {
                get { return this.sourceRoot; }
            }
        }

        /// <summary>
        /// Prunes numbered history folders on its own below-normal-priority thread, which the
        /// constructor starts.
        /// </summary>
        class HistoryCleaner
        {
            PathName.Dir historyRoot;
            int minDeleteIndex;
            Thread cleanerThread;

            public HistoryCleaner(PathName.Dir backupRoot, int minDeleteIndex)
            {
                // A path prefix, not a real folder: it yields …\Older., so matching and parsing
                // can work on the number that follows.
                this.historyRoot = backupRoot + new PathName.Dir(BackupDepot.HistoryString);
                this.minDeleteIndex = minDeleteIndex;

                this.cleanerThread = new Thread(this.CleanDirs);
                this.cleanerThread.Priority = ThreadPriority.BelowNormal;
                this.cleanerThread.Start();
            }

            /// <summary>
            /// Raises the thread's priority so it finishes sooner, then blocks until it ends. A
            /// thread that has already ended throws ThreadStateException on the priority change,
            /// which is only logged.
            /// </summary>
            public void WaitOn()
            {
                try
                {
                    this.cleanerThread.Priority = ThreadPriority.AboveNormal;
                }
                catch (ThreadStateException tex)
                {
                    Debug.Log(HardCore.Base.Channel.BackupDepot, Debug.Level.Verbose, "HardCore.BackupDepot.HistoryCleaner.WaitOn -> Thread is dead; priority could not be set: " + tex.Message);
                }

                try
                {
                    this.cleanerThread.Join();
                }
                catch (ThreadAbortException taex)
                {
                    Debug.Log(HardCore.Base.Channel.BackupDepot, Debug.Level.Error, "HardCore.BackupDepot.HistoryCleaner.WaitOn -> Thread was aborted: " + taex.Message);
                    // Cancels the abort on the waiting thread so the caller can go on to the
                    // remaining cleaners.
                    Thread.ResetAbort();
                }
            }

            void CleanDirs()
            {
                try
                {
                    Debug.Log(HardCore.Base.Channel.BackupDepot, Debug.Level.Verbose, "HardCore.BackupDepot.HistoryCleaner.CleanDirs -> Clean from " + this.historyRoot + " starting at " + this.minDeleteIndex);

                    // Lists every folder whose path begins with the Older. prefix, e.g. Older.1
                    // through Older.7.
                    List<PathName> outDirs = BuildHelpers.CreateFileList(this.historyRoot.FullName + "*", FileSearch.Directories);
                    foreach (var outDir in outDirs)
                    {
                        if (outDir.FullName.StartsWith(this.historyRoot.FullName, StringComparison.OrdinalIgnoreCase))
                        {
                            // Folders whose text after the prefix is not an integer are skipped.
                            int index;
                            // With minDeleteIndex 6, Older.6 and Older.7 are deleted while Older.1
                            // to Older.5 stay.
                            if (int.TryParse(outDir.FullName.Substring(this.historyRoot.Length), out index) && index >= this.minDeleteIndex)
                            {
                                Debug.Log(HardCore.Base.Channel.BackupDepot, Debug.Level.Verbose, "HardCore.BackupDepot.HistoryCleaner.CleanDirs -> Deleting " + outDir.FullName);
                                FileSys.ForceDeleteDirectory(outDir.FullName);
                            }
                        }
                    }
                }
                catch (HardCore.BackupDepot.Exception ex)
                {
                    // These two exception kinds are logged, not rethrown, because an exception
                    // leaving a thread method ends the process.
                    Debug.Log(HardCore.Base.Channel.BackupDepot, Debug.Level.Error, "HardCore.BackupDepot.HistoryCleaner.CleanDirs -> Caught exception: " + ex.Message);
                }
                catch (IOException ex)
                {
                    Debug.Log(HardCore.Base.Channel.BackupDepot, Debug.Level.Error, "HardCore.BackupDepot.HistoryCleaner.CleanDirs -> Caught IO exception: " + ex.Message);
                }
            }
        }
    }
}
