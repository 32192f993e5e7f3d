/*
 * Contract for writing into a SerializationBuffer; every implementing type needs a
 * SerializableNameAttribute, or SerializationLabels cannot initialize.
 */
namespace HardCore.Blackboard.Internal {
    interface ISerializable {
        void Serialize(SerializationBuffer buffer);
    }
}
