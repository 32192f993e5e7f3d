using System;

namespace GaldaTec.Core {
    /// <summary>
    /// Debug channels of the rules engine, the cloud clients and the online client; each a single bit, so they combine with |.
    /// </summary>
    [Flags]
    [HardCore.Channels]
    public enum Channel {
        RULES = 1 << 0,
        EVENTS = 1 << 1,
        ALWAYS = 1 << 2,
        Login = 1 << 3,
        OnlineClient = 1 << 4,
    }
}
