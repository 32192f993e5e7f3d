/*
 * Six flags, each one distinct bit, so any set combines into one value (Database | Table is 0x6).
 */
namespace HardCore.Blackboard {
    [System.Flags]
    [Channels]
    public enum Channels {
        Custodian       = 0x00000001,
        Database        = 0x00000002,
        Table           = 0x00000004,
        Row             = 0x00000008,
        Serialization   = 0x00000010,
        Resolution      = 0x00000020
    }
}
