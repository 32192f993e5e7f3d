/*
 * Contract for returning an object as T, a class that is also IGettable.
 */
namespace HardCore.Blackboard {
    public interface IGettable {
        T As<T>() where T : class, IGettable;
    }
}
