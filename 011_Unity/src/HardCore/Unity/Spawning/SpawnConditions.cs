namespace HardCore.Unity.Spawning {
    /// <summary>
    /// Defines when an object spawned by a spawner is active in the scene relative
    /// to the activation of the scene.
    /// </summary>
    public enum SpawnTiming {
        /// <summary>
        /// Spawn this object when the scene is loaded, and set it inactive
        /// until the spawner is activated.
        /// </summary>
        PreSpawned,
        /// <summary>
        /// Instantiate this object from a prefab only when its spawner is
        /// activated, and destroy it when the spawner is deactivated.
        /// </summary>
        OnDemand,
    }
    /// <summary>
    /// Defines when the activation conditions for spawners in a depot are determined.
    /// </summary>
    public enum SpawnDepotCondition {
        /// <summary>
        /// UseProjectSetting defers to the SpawnProjectCondition value.
        /// </summary>
        UseProjectSetting,
        PreSpawned,
        OnDemand,
    }
    /// <summary>
    /// Defines when the activation conditions for all spawn depots in the scene are determined.
    /// </summary>
    public enum SpawnProjectCondition {
        PreSpawned,
        OnDemand,
    }
    /// <summary>
    /// Defines when the activation conditions for spawners are determined.
    /// </summary>
    public enum SpawnerCondition {
        /// <summary>
        /// UseDepotSetting defers to the depot's SpawnDepotCondition, which may in turn defer to
        /// the project.
        /// </summary>
        UseDepotSetting,
        PreSpawned,
        OnDemand,
    }
}
