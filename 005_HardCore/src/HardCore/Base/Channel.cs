/*
 * Flag bits naming HardCore's debug channels, combinable with bitwise or.
 */
using System;

namespace HardCore.Base
{
    // Debug channels
    [Flags, Channels]
    public enum Channel
    {
        BackupDepot = (1 << 0)
    }
}
