/*
 * Lets a scene object request spawns of its SpawnTarget prefab from the depot. It registers the
 * prefab in Start and deregisters in OnDestroy. A matching Event only sets a flag, and the next
 * Update turns that flag into a depot Trigger. The context-menu methods let the editor show, hide
 * or create the depot.
 */
using HardCore.Unity;
using HardCore.Unity.Spawning;
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Debug = HardCore.Debug;

#pragma warning disable 0660, 0661

[AddComponentMenu("HardCore/Spawning/Spawner")]
public class HardCoreSpawner : MonoBehaviour
{
    [HideInInspector]
    [SerializeField]
    private SpawnerCondition __spawnCondition = SpawnerCondition.UseDepotSetting;
    public SpawnerCondition Condition { get { return __spawnCondition; } set { __spawnCondition = value; } }

    [HideInInspector]
    [SerializeField]
    private GameObject __spawnTarget = null;
    /// <summary>
    /// Start registers under the value it has at that moment. Trigger, Release and Deregister look
    /// up the current value, so changing it later makes them miss the registered entry.
    /// </summary>
    public GameObject SpawnTarget { get { return __spawnTarget; } set { __spawnTarget = value; } }

    [SerializeField]
    [HideInInspector]
    private List<string> __spawnEvents = new List<string>();
    public List<string> SpawnEvents { get { return __spawnEvents; } }

    public void Debug_Spawn()
    {
        if(Application.isEditor)
        {
            Spawn();
        }
    }

    private HardCoreSpawnDepot depot;
    private bool spawn = false, kill = false;

    private void Reset()
    {
    }

    private void Awake()
    {
        // In play mode this creates the depot if the scene has none.
        depot = HardCoreSpawnDepot.Instance;
    }

    private void Start()
    {
        if (depot != null)
        {
            // Registering only queues the prefab. A spawn before the depot's Update has made the
            // copy hits the depot's null-Spawnable assertion and does nothing.
            depot.Register(this);
        }
    }

    private void Update()
    {
        // Flags are consumed here, so a spawn happens on this object's next Update rather than
        // inside Event.
        if(spawn)
        {
            spawn = false;
            Spawn();
        }
        if(kill)
        {
            kill = false;
            Kill();
        }
    }

    private void OnDestroy()
    {
        if(depot != null)
        {
            depot.Deregister(this);
        }
    }

    private void Event(string eventName)
    {
        // Event names are matched exactly, by string equality against the list.
        if(SpawnEvents.Contains(eventName))
        {
            Debug.Log(Channel.Spawning, $"{GetType().FullName} '{name}' spawning from event '{eventName}'.");
            spawn = true;
        }
    }

    private void Spawn()
    {
        if(SpawnTarget == null)
        {
            Debug.Error(()=>$"No spawn target for {GetType().FullName} '{name}'!");
        }
        else if (depot == null)
        {
            Debug.Error(()=>$"No depot found to spawn '{name}'!");
        }
        else
        {
            depot.Trigger(this);
        }
    }

    private void Kill()
    {
        // Halts and hides the prefab's shared copy, which also ends a spawn started by another
        // spawner of the same prefab.
        depot.Release(this);
    }

    // ==========================================================================
    // Editor
    // ==========================================================================

    [ContextMenu("Show | Hide Prefab Depot")]
    private void ShowHidePrefabDepot()
    {
        if (HardCoreSpawnDepot.Instance != null)
        {
            Debug.Log(Channel.Spawning, "Flags - " + HardCoreSpawnDepot.Instance.gameObject.hideFlags);
            // XOR flips only the HideInHierarchy bit and leaves the depot's other flags as they
            // were.
            HardCoreSpawnDepot.Instance.gameObject.hideFlags ^= HideFlags.HideInHierarchy;
            Debug.Log(Channel.Spawning, "Flags - " + HardCoreSpawnDepot.Instance.gameObject.hideFlags);
        }
        else
        {
            Debug.Warning("Prefab Depot '" + HardCoreSpawnDepot.Instance + "' does not exist!");
        }
    }
     
    [ContextMenu("Create Prefab Depot")]
    private void CreatePrefabDepot()
    {
        // In play mode Instance creates a depot itself, so the Create branch is reached only in
        // edit mode, where Instance returns null when none exists.
        if (HardCoreSpawnDepot.Instance == null)
        {
            HardCoreSpawnDepot.Create();
        }
        else
        {
            Debug.Warning("Prefab Depot '" + HardCoreSpawnDepot.Instance + "' already exists!");
        }
    }
}
