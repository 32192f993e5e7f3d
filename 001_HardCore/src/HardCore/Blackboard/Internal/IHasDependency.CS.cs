/*
 * Contract for Resolve against base SerializationElements, reporting success, and for Refresh
 * through a workshop.
 */
namespace HardCore.Blackboard.Internal {
    interface IHasDependency {
        bool Resolve(SerializationElements baseElements);

        void Refresh(IResolveWorkshop resolveWorkshop, SerializationElements baseElements);
    }
}
