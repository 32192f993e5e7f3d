/*
 * Pools one pre-made instance per spawn prefab. Spawners register their SpawnTarget prefab, and
 * the depot keeps a map from prefab to its clients and its single HardCoreSpawnable copy. Each
 * Update creates missing copies, at most InstantiateSpeed per frame. Trigger moves a copy to the
 * calling spawner and restarts it, and Release halts it. Instance finds the scene's depot or, in
 * play mode, creates one.
 */
using HardCore.Unity;
using HardCore.Unity.Spawning;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Debug = HardCore.Debug;

[AddComponentMenu("")]
public class HardCoreSpawnDepot : MonoBehaviour
{
    public const int InstantiateSpeedDefault = 5;

    [SerializeField]
    [HideInInspector]
    SpawnDepotCondition __condition = SpawnDepotCondition.UseProjectSetting;
    public SpawnDepotCondition Condition { get { return __condition; } set { __condition = value; } }

    [SerializeField]
    [HideInInspector]
    int __instantiateSpeed = InstantiateSpeedDefault;
    /// <summary>
    /// Values below 1 are clamped to 1, for example 0 or -3 become 1, so the per-frame cap allows
    /// at least one instantiation.
    /// </summary>
    public int InstantiateSpeed { get { return __instantiateSpeed; } set { __instantiateSpeed = Mathf.Max(1,value); } }

    /// <summary>
    /// Searches the scene on every access and uses the first depot found. Outside play mode it
    /// returns null instead of creating a depot.
    /// </summary>
    public static HardCoreSpawnDepot Instance
    {
        get
        {
            HardCoreSpawnDepot depot = null;

            var depots = FindObjectsOfType(typeof(HardCoreSpawnDepot));
            Debug.Assert(depots.Length <= 1, ()=> $"Found too many ({depots.Length}) HardCorePrefabDepot objects in scene: {String.Join(",", depots.Select(d => d.name).ToArray())}!");

            if(depots.Length > 0)
            {
                depot = depots[0] as HardCoreSpawnDepot;
            }
            else if (Application.isPlaying)
            {
                depot = Create();
            }

            return depot;
        }
    }

    /// <summary>
    /// Throws if any depot already exists; the message gets that depot through Instance. Returns
    /// null if the GameObject could not be made.
    /// </summary>
    public static HardCoreSpawnDepot Create()
    {
        if (FindObjectsOfType(typeof(HardCoreSpawnDepot)).Length>0)
        {
            throw new InvalidOperationException("Prefab Depot '" + Instance + "' already exists!");
        }
        HardCoreSpawnDepot depot = null;
        var go = GameObjUtil.CreateGameObject(".Prefab Depot", null, typeof(HardCoreSpawnDepot));
        if (go != null)
        {
            depot = GameObjUtil.GetComponent<HardCoreSpawnDepot>(go);
        }
        return depot;
    }

    /// <summary>
    /// Goes through Instance, so in play mode it creates an empty depot if none exists.
    /// </summary>
    public static void Stop()
    {
        Instance.ReleaseAll();
    }

    /// <summary>
    /// One entry per distinct prefab. Spawnable stays null until PopulateDepot makes the copy, and
    /// the constructor records the first registering spawner.
    /// </summary>
    public class SpawnableData
    {
        public HardCoreSpawnable Spawnable;
        public readonly List<HardCoreSpawner> Clients = new List<HardCoreSpawner>();

        public SpawnableData(HardCoreSpawner client)
        {
            Clients.Add(client);
            Spawnable = null;
        }
    }

    public IEnumerable<KeyValuePair<GameObject,SpawnableData>> SpawnTargets { get { return spawnTargets; } }

    public void Register(HardCoreSpawner client)
    {
        Debug.Assert(client != null, "Null spawner!");
        if (client != null)
        {
            RegisterTarget(client, client.SpawnTarget);
        }
    }

    public void Deregister(HardCoreSpawner client)
    {
        Debug.Assert(client != null, "Null spawner!");
        if (client != null)
        {
            DeregisterTarget(client, client.SpawnTarget);
        }
    }

    public void Trigger(HardCoreSpawner client)
    {
        Debug.Assert(client != null, "Null spawner!");
        if (client != null)
        {
            TriggerTarget(client, client.SpawnTarget);
        }
    }

    public void Release(HardCoreSpawner client)
    {
        Debug.Assert(client != null, "Null spawner!");
        if (client != null)
        {
            ReleaseTarget(client, client.SpawnTarget);
        }
    }

    /// <summary>
    /// Passes each target's first client, because ReleaseTarget only acts for a registered client.
    /// Targets whose client list is empty are left running.
    /// </summary>
    public void ReleaseAll()
    {
        foreach(var target in spawnTargets)
        {
            if(target.Value.Clients.Count > 0)
            {
                ReleaseTarget(target.Value.Clients.First(), target.Key);
            }
        }
    }
    
    void Update()
    {
        PopulateDepot(InstantiateSpeed);
    }

    private readonly Dictionary<GameObject, SpawnableData> spawnTargets = new Dictionary<GameObject, SpawnableData>();
    /// <summary>
    /// False while some registered prefab may still lack a copy; RegisterTarget clears it for each
    /// new prefab.
    /// </summary>
    private bool populated = true;

    private void RegisterTarget(HardCoreSpawner client, GameObject spawnTarget)
    {
        Debug.Assert(spawnTarget != null, "Null spawn target!");
        if (spawnTarget != null)
        {
            SpawnableData data;
            if (spawnTargets.TryGetValue(spawnTarget, out data))
            {
                // A prefab shared by several spawners keeps one entry and one copy. Registering
                // the same spawner twice adds it twice, and each Deregister removes one
                // occurrence.
                data.Clients.Add(client);
            }
            else
            {
                spawnTargets[spawnTarget] = new SpawnableData(client);
                populated = false;
            }
        }
    }

    private void DeregisterTarget(HardCoreSpawner client, GameObject spawnTarget)
    {
        SpawnableData data;
        // An entry whose client list becomes empty is kept, together with its copy.
        if (spawnTargets.TryGetValue(spawnTarget, out data))
        {
            if (!data.Clients.Remove(client))
            {
                Debug.Warning(()=>$"Failed to remove client '{(client!=null ? client.name : "Null")}' from spawn target '{spawnTarget.name}'!");
            }
        }
    }

    private void TriggerTarget(HardCoreSpawner client, GameObject spawnTarget)
    {
        SpawnableData data;
        if (spawnTargets.TryGetValue(spawnTarget, out data))
        {
            // There is one copy per prefab, so a trigger from a second client moves the same copy
            // away from the first.
            if (data.Clients.Contains(client))
            {
                Debug.Assert(data.Spawnable != null, () => $"No Spawnable found for target '{spawnTarget}'!");
                if (data.Spawnable != null)
                {
                    data.Spawnable.Spawn(client.transform);
                }
            }
            else
            {
                Debug.Error(()=>$"Spawner '{(client!=null ? client.name : "Null")}' is not a client for spawn target '{spawnTarget.name}'!");
            }
        }
    }

    private void ReleaseTarget(HardCoreSpawner client, GameObject spawnTarget)
    {
        SpawnableData data;
        if (spawnTargets.TryGetValue(spawnTarget, out data))
        {
            if (data.Clients.Contains(client))
            {
                Debug.Assert(data.Spawnable != null,
                    () => $"No Spawnable found for target '{spawnTarget}'!");
                if (data.Spawnable != null)
                {
                    data.Spawnable.Halt();
                }
            }
            else
            {
                Debug.Error(()=>$"Spawner '{(client!=null ? client.name : "Null")}' is not a client for spawn target '{spawnTarget.name}'!");
            }
        }
    }

    /// <summary>
    /// Fills in missing copies, stopping once maxInstantiations copies were made this call. Example
    /// with 12 new prefabs and a cap of 5: the first and second frames make 5 each and stay
    /// unpopulated, and the third makes 2, and since 2 &lt; 5 it marks populated. If exactly 5
    /// remain, that frame makes 5, and the next frame makes 0 and marks populated.
    /// </summary>
    private void PopulateDepot(int maxInstantiations)
    {
        if (!populated)
        {
            var start = Time.realtimeSinceStartup;
            var instantiations = 0;
            foreach (var spawnTarget in spawnTargets)
            {
                GameObject go;
                // The Key check skips prefabs that were destroyed after registration.
                if(spawnTarget.Value.Spawnable == null && spawnTarget.Key != null)
                {
                    go = Instantiate(spawnTarget.Key);
                    Debug.Assert(go != null, () => "Unable to instatiate '" + spawnTarget.Key.name + "'!");
                    if (go != null)
                    {
                        go.transform.parent = transform;
                        // When the copy is active, AddComponent runs the Spawnable's Awake, which
                        // builds its supervisors and deactivates the copy until it is spawned.
                        var component = go.AddComponent<HardCoreSpawnable>();
                        if(component != null)
                        {
                            spawnTarget.Value.Spawnable = component;
                        }
                        // Only successful instantiations count toward the cap.
                        if (++instantiations >= maxInstantiations)
                        {
                            break;
                        }
                    }
                }
            }
            if(instantiations < maxInstantiations)
            {
                populated = true;
            }
            Debug.Log(Channel.Spawning, $"PopulateDepot ({instantiations}): Time={Time.realtimeSinceStartup - start}");
        }
    }
}
