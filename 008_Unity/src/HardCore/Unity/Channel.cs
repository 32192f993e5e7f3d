using System;

using HardCore;

namespace HardCore.Unity
{
  // Debug channels
  [Flags, Channels]
  public enum Channel
  {
    Object = (1 << 0),
    GameObj = (1 << 1),
    State = (1 << 2),
    Settings = (1 << 3),
    Assets = (1 << 4),
    AssetLoad = (1 << 5),
    AssetAgent = (1 << 6),
    Animation = (1 << 7),
    Audio = (1 << 8),
    Gui = (1 << 9),
    Math = (1 << 10),
    Info = (1 << 11),
    /// <summary>
    /// Each member is a single bit so channels combine with bitwise or.
    /// </summary>
    Spawning = (1 << 12),
    ProjectSettings = (1 << 13),
    LevelRestart = (1 << 14),
    Debug = (1 << 15)
  }
}
