/*
 * Contract for objects that expose a Spuid through a read-only property.
 */
namespace HardCore.Blackboard {
    interface ISpuid {
        Spuid Spuid { get; }
    }
}
