// The HardCore libraries that the game's scene does not hold, on the Unity stand-in: the debug overlays (007/008),
// spawning (011), scene loads (011/013), and paths, backups and junctions (005) in a temporary folder.
// It does the Unity host's part (the scene, the editor's Reset, frames, a click) and prints what the libraries compute.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HardCore;
using JunctionResolve;
using UnityEngine;
using UnityEngineHost;

// A container for one object that outlives scene loads, as a game declares one.
class NoteContainer : HardCoreScenePersistentContainer<string>
{
}

static class Program
{
    // Adds a component as the editor does: its Reset seeds it.
    static T Add<T>(GameObject go) where T : Component
    {
        var component = go.AddComponent<T>();
        typeof(T).GetMethod("Reset", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(component, null);
        return component;
    }

    static string Drawn()
    {
        return string.Join("; ", Engine.Drawn.Select(d => string.Join(" ", d.ToString().Split('\t', StringSplitOptions.RemoveEmptyEntries))));
    }

    static void Main()
    {
        string tmp = Directory.CreateTempSubdirectory("HardCore").FullName;
        // The build writes its number where Resources.Load finds it.
        File.WriteAllText(Path.Combine(tmp, "JenkinsInfo.txt"), "BuildNum=17\n");
        Engine.ResourcesPath = tmp;
        Engine.Log = Console.Error;

        // 1. Debug overlays; the scene's objects wake together, once they are set up.
        var overlays = new GameObject("Debug");
        overlays.SetActive(false);
        Add<HardCoreBuildInfo>(overlays);
        Add<HardCoreBuildInfoDisplay>(overlays);
        Add<HardCoreFrameRateDisplay>(overlays);
        Add<HardCoreMemoryDisplay>(overlays);
        overlays.SetActive(true);
        Engine.Frame();
        Engine.Frame();
        Console.WriteLine("Debug overlays: " + Drawn());
        Engine.Click(Engine.Drawn.First(d => d.Text.EndsWith(" MB")).Number);
        Engine.Frame();
        Engine.Frame();
        Console.WriteLine("Memory button clicked: " + Drawn());

        // 2. Spawning: the depot keeps a copy of the prefab, the spawner's event spawns it where the spawner stands.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var siren = new GameObject("Siren");
        siren.transform.parent = prefabs.transform;
        var spawner = new GameObject("Spawner").AddComponent<HardCoreSpawner>();
        spawner.SpawnTarget = siren;
        spawner.SpawnEvents.Add("Alarm");
        spawner.transform.position = new Vector3(3f, 4f, 0f);
        Engine.Frame();
        spawner.BroadcastMessage("Event", "Alarm");
        Engine.Frame();
        var spawnDepot = HardCoreSpawnDepot.Instance;
        var copies = spawnDepot.SpawnTargets.Select(t => t.Value.Spawnable).ToList();
        Console.WriteLine("Spawning: {0} of {1} in {2} active, {3} at {4}", copies.Count(c => c.gameObject.activeSelf), copies.Count,
            spawnDepot.name, copies[0].name, copies[0].transform.position);

        // 3. Scene loads: the next scene holds a second singleton.
        var singleton = new GameObject("Audio", typeof(HardCoreSingleton));
        var note = NoteContainer.Create<NoteContainer>("kept across loads");
        GameObject nextSingleton = null;
        Engine.SceneLoader = name => nextSingleton = new GameObject("Audio", typeof(HardCoreSingleton));
        new HardCoreSceneReference("Assets/Scenes/Street.unity").Load();
        Engine.Frame();
        Console.WriteLine("Scene loads: {0} loaded; first singleton kept: {1}, the next scene's destroyed: {2}; container holds \"{3}\"",
            HardCoreSceneReference.CurrentScene, (bool)singleton, !nextSingleton, note.Obj);

        // 4. Paths, backups and junctions.
        string src = Path.Combine(tmp, "src");
        Directory.CreateDirectory(Path.Combine(src, "data"));
        foreach (var name in new[] { "a.txt", "b.txt", "c.log" })
            File.WriteAllText(Path.Combine(src, "data", name), name);
        PathName joined = new PathName.Dir(src + "/data/./old/..") + new PathName.File("a.txt");
        Console.WriteLine("PathName: src/data/./old/.. + a.txt = {0}", Path.GetRelativePath(tmp, joined.FullName));
        Console.WriteLine("CreateFileList data/*.txt: {0}", string.Join(", ", BuildHelpers.CreateFileList(src + "/data/*.txt").Select(p => p.Name).OrderBy(n => n)));
        var depot = new BackupDepot("example");
        depot.AddBackupDirectory(new PathName.Dir(src), new PathName.Dir("data"));
        depot.Backup(joined, BackupAction.Copy);
        depot.Backup(new PathName.File(src + "/data/b.txt"), BackupAction.Move);
        string recent = src + ".HC.BACKUP/example/Recent/data/";
        Console.WriteLine("Backup: a.txt copied to {0} (source kept: {1}), b.txt moved to {2} (source kept: {3})",
            Path.GetRelativePath(tmp, recent + "a.txt"), File.Exists(src + "/data/a.txt"), Path.GetRelativePath(tmp, recent + "b.txt"), File.Exists(src + "/data/b.txt"));
        string link = Path.Combine(tmp, "link");
        Directory.CreateSymbolicLink(link, Path.Combine(src, "data"));
        Console.WriteLine("Junction: link/a.txt resolves to {0}", Path.GetRelativePath(tmp, Junction.ResolveTargets(Path.Combine(link, "a.txt"))));

        // A depot's finalizer waits for its history cleaner before the folder goes.
        depot = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Directory.Delete(tmp, true);
    }
}
