using System;

namespace GaldaTec.Core {
    /// <summary>
    /// Debug channels of the rules engine and the cloud clients; each a single bit, so they combine with |.
    /// </summary>
    [Flags]
    [HardCore.Channels]
    public enum Channel {
        RULES = 1 << 0,
        EVENTS = 1 << 1,
        ALWAYS = 1 << 2,
        Login = 1 << 3,
    }
}
