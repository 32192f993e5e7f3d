using HardCore.Unity;
using HardCore.Unity.Spawning;

/// Derived from generic HardCoreProjectSettings to allow Editor management of
/// project settings with Play-Mode or Build-Mode access via Resource load.
public class HardCoreSpawnProjectSettings : HardCoreProjectSettings
{

    /// <summary>
    /// Serialized field that is compared against its default when deciding whether to save.
    /// </summary>
    public SpawnProjectCondition Condition;
}
