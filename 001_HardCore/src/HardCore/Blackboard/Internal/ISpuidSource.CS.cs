/*
 * Contract for a source that returns a Spuid from each NewSpuid call.
 */
namespace HardCore.Blackboard.Internal {
    interface ISpuidSource {
        Spuid NewSpuid();
    }
}
