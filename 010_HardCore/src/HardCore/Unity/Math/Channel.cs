using System;

namespace HardCore.Unity.Math
{
    /// <summary>
    /// A channel.
    /// </summary>
    [Channels]
    [Flags()]
    public enum Channel : int
    {
        /// <summary>
        /// The path.
        /// </summary>
        Path = 1
    }
}
