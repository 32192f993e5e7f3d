// The game keeps global state (HardCore.Debug's channels, the Unity stand-in's scene): tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
