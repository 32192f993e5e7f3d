/*
 * Contract to register or unregister an IHasDependency target for resolution.
 */
namespace HardCore.Blackboard.Internal {
    interface IResolveWorkshop {
        void RequiresResolution(IHasDependency target);

        void RemoveResolution(IHasDependency target);
    }
}
