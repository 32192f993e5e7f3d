/*
 * Each test builds a fresh temporary tree holding src/data/sub/a.txt and src/data/b.txt, then
 * drives a BackupDepot named "proc" whose one root is src. Copies and moves land beside the root,
 * under src.HC.BACKUP/proc/Recent. Constructing another depot for the same root turns Recent into
 * Older.1 and starts a cleaner on its own thread that removes numbered Older folders. Dispose runs
 * pending finalizers before the recursive delete, for the reason its comment gives.
 */
using System;
using System.IO;
using HardCore;
using Xunit;

namespace Precinct.Tests.HardCorePaths {
	public class BackupDepotTests : IDisposable {
		/// <summary>
		/// xUnit constructs the class for every test, so each test gets its own GUID-named folder;
		/// the initializer runs before the constructor body, so tmp already exists when src is
		/// built from it.
		/// </summary>
		readonly string tmp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
		readonly string src;

		public BackupDepotTests() {
			src = Path.Combine(tmp, "src");
			Directory.CreateDirectory(Path.Combine(src, "data", "sub"));
			File.WriteAllText(Path.Combine(src, "data", "sub", "a.txt"), "a");
			File.WriteAllText(Path.Combine(src, "data", "b.txt"), "b");
		}

		public void Dispose() {
			// A depot's finalizer waits for its history cleaner thread before the folders go.
			GC.Collect();
			GC.WaitForPendingFinalizers();
			Directory.Delete(tmp, true);
		}

		BackupDepot NewDepot() {
			var depot = new BackupDepot("proc");
			// Every depot in these tests has the single root src, so every backup goes under
			// src.HC.BACKUP/proc.
			depot.AddBackupDirectory(new PathName.Dir(src), new PathName.Dir("data"));
			return depot;
		}

		[Fact]
		public void CopyAndMovePutFilesUnderRecent() {
			var depot = NewDepot();
			// Copy of a whole folder keeps the source in place, while the Move below removes b.txt
			// from src.
			depot.Backup(new PathName.Dir(src + "/data/sub"), BackupAction.Copy);
			depot.Backup(new PathName.File(src + "/data/b.txt"), BackupAction.Move);
			string recent = src + ".HC.BACKUP/proc/Recent/data";
			Assert.Equal("a", File.ReadAllText(recent + "/sub/a.txt"));
			Assert.True(File.Exists(src + "/data/sub/a.txt"));
			Assert.Equal("b", File.ReadAllText(recent + "/b.txt"));
			Assert.False(File.Exists(src + "/data/b.txt"));
		}

		[Fact]
		public void CopyKeepsTheFirstBackupAndANewDepotRotatesRecentToOlder1() {
			var depot = NewDepot();
			depot.Backup(new PathName.Pattern(src + "/data/*.txt"), BackupAction.Copy);
			File.WriteAllText(Path.Combine(src, "data", "b.txt"), "changed");
			// The second Copy of b.txt after the edit doesn't replace the first backup: Older.1
			// still holds "b", not "changed".
			depot.Backup(new PathName.File(src + "/data/b.txt"), BackupAction.Copy);
			// The new depot is thrown away at once; its construction alone rotates Recent to
			// Older.1 and leaves Recent empty.
			NewDepot();
			string backup = src + ".HC.BACKUP/proc";
			Assert.Equal("b", File.ReadAllText(backup + "/Older.1/data/b.txt"));
			Assert.Empty(Directory.GetFileSystemEntries(backup + "/Recent"));
		}

		[Fact]
		public void HistoryCleanerDeletesOldNumberedFoldersAndSkipsOthers() {
			string older = src + ".HC.BACKUP/proc/Older.";
			Directory.CreateDirectory(older + "bak");
			// "7" parses as a history number and is deleted; "bak" doesn't, so the cleaner leaves
			// it.
			Directory.CreateDirectory(older + "7");
			NewDepot();
			// The cleaner works on a thread of its own.
			for(int i = 0; i < 100 && Directory.Exists(older + "7"); ++i) System.Threading.Thread.Sleep(50);
			Assert.False(Directory.Exists(older + "7"));
			Assert.True(Directory.Exists(older + "bak"));
		}

		[Fact]
		public void RejectsMissingRootsOverlapsAndSources() {
			var depot = NewDepot();
			// Three rules in order: a root that doesn't exist, a root inside the already
			// registered src, and a source file that isn't there.
			Assert.Throws<BackupDepot.Exception.InvalidRootDirectory>(() => depot.AddBackupDirectory(new PathName.Dir(tmp + "/none"), new PathName.Dir("")));
			Assert.Throws<BackupDepot.Exception.RootDirectoryOverlap>(() => depot.AddBackupDirectory(new PathName.Dir(src + "/data"), new PathName.Dir("")));
			Assert.Throws<BackupDepot.Exception.BackupSourceNotFound>(() => depot.Backup(new PathName.File(src + "/data/none.txt"), BackupAction.Copy));
		}
	}
}
