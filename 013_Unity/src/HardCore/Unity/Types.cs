/*
 * Holds small serializable value types for Unity scripts. Placement stores a position and
 * rotation, and OffsetPlacement reads and writes them relative to a root Transform. The Nullable
 * family wraps a struct in a class whose hasValue flag and value are serialized fields, with
 * implicit conversions to and from System.Nullable. The enum holders persist only the member's
 * name and parse it back on first read. The timed holders drop their value once game time passes a
 * deadline set at assignment. Channel lists log channel bits, and TypeAttribute carries a
 * UnityEngine.Object-derived type.
 */
using System;
using UnityEngine;

namespace HardCore.Unity {
    public static class Types {
        [Serializable]
        public class Placement {
            /// <summary>
            /// Reset is virtual, so an override in a subclass runs here, before that subclass's own
            /// constructor body.
            /// </summary>
            public Placement() {
                Reset();
            }

            public Placement(Vector3 position, Quaternion rotation) {
                Position = position;
                Rotation = rotation;
            }

            [SerializeField] public Vector3 Position = Vector3.zero;
            [SerializeField] public Quaternion Rotation = Quaternion.identity;

            public virtual void Reset() {
                Position = Vector3.zero;
                Rotation = Quaternion.identity;
            }
        } // Placement

        /// <summary>
        /// Position and Rotation hold values in root's local space, and each Get/Set pair undoes
        /// the other for the same root; for example, a root at (0,0,5) with no rotation and unit
        /// scale turns Position (1,0,0) into world (1,0,5).
        /// </summary>
        [Serializable]
        public class OffsetPlacement : Placement {
            public Vector3 GetWorldPosition(Transform root) {
                return root.TransformPoint(Position);
            }

            public void SetWorldPosition(Vector3 worldPosition, Transform root) {
                Position = root.InverseTransformPoint(worldPosition);
            }

            public Quaternion GetWorldRotation(Transform root) {
                return root.rotation * Rotation;
            }

            public void SetWorldRotation(Quaternion worldRotation, Transform root) {
                // Left-multiplying by the inverse root rotation cancels the root.rotation *
                // Rotation product used by GetWorldRotation.
                Rotation = Quaternion.Inverse(root.rotation) * worldRotation;
            }
        }

        [Serializable]
        public class Nullable<T> where T : struct {
            public Nullable() {
                hasValue = false;
                value = default(T);
            }

            public Nullable(T value) {
                hasValue = true;
                this.value = value;
            }

            public Nullable(T? value) {
                // When value is null, the assignment in the condition sets hasValue to false, and
                // the field keeps default(T) from its initializer.
                if (hasValue = value.HasValue) {
                    this.value = value.Value;
                }
            }

            [SerializeField] public bool hasValue = false;
            [SerializeField] public T value = default(T);

            /// <summary>
            /// Only clears the flag; the old value stays in the field, but Value throws until a new
            /// one is set.
            /// </summary>
            public void Reset() {
                hasValue = false;
            }

            public void Reset(T value) {
                hasValue = true;
                this.value = value;
            }

            /// <summary>
            /// Null references and empty wrappers both convert to a null T?, so callers can use the
            /// ?? and HasValue idioms of System.Nullable.
            /// </summary>
            public static implicit operator T?(Nullable<T> value) {
                return value != null && value.HasValue ? (T?)value.Value : null;
            }

            public static implicit operator Nullable<T>(T value) {
                return new Nullable<T>(value);
            }

            public static implicit operator Nullable<T>(T? value) {
                return new Nullable<T>(value);
            }

            /// <summary>
            /// An empty wrapper never equals any value, including default(T): an empty
            /// Nullable&lt;int&gt; compared with 0 gives false.
            /// </summary>
            public static bool operator ==(Nullable<T> ni, T val) {
                return ni.HasValue && ni.Value.Equals(val);
            }

            public static bool operator !=(Nullable<T> ni, T val) {
                return !(ni == val);
            }

            public bool HasValue {
                get {
                    return hasValue;
                }
            }

            /// <summary>
            /// Throws InvalidOperationException when empty rather than returning the stale field.
            /// </summary>
            public T Value {
                get {
                    if (hasValue) {
                        return value;
                    }
                    else {
                        throw new InvalidOperationException("Nullable object must have a value!");
                    }
                }
            }

            public override string ToString() {
                return hasValue ? value.ToString() : "Null";
            }

            public override bool Equals(object obj) {
                var wp = obj as Nullable<T>;
                return wp != null && this == wp;
            }

            public override int GetHashCode() {
                return base.GetHashCode();
            }
        } // Nullable

        [Serializable]
        public class NullableInt : Nullable<int> {
            public NullableInt() {
            }

            public NullableInt(int value)
                : base(value) {
            }

            public NullableInt(int? value)
                : base(value) {
            }

            public static implicit operator NullableInt(int? value) {
                return new NullableInt(value);
            }

            /// <summary>
            /// Null propagates like lifted arithmetic: a wrapper holding 3 times 4 gives 12, and an
            /// empty one gives a new empty wrapper.
            /// </summary>
            public static NullableInt operator *(NullableInt ni, int val) {
                return new NullableInt(ni.HasValue ? (int?)(ni.Value * val) : null);
            }

            /// <summary>
            /// The casts route to the base operators, which test HasValue before comparing.
            /// </summary>
            public static bool operator ==(NullableInt ni, int val) {
                return (Nullable<int>)ni == val;
            }

            /// <summary>
            /// The forms with the int on the left go through the implicit T? conversion, so a null
            /// reference or an empty wrapper compares unequal to every int.
            /// </summary>
            public static bool operator ==(int val, NullableInt ni) {
                return val == (int?)(Nullable<int>)ni;
            }

            public static bool operator !=(NullableInt ni, int val) {
                return (Nullable<int>)ni != val;
            }

            public static bool operator !=(int val, NullableInt ni) {
                return val != (int?)(Nullable<int>)ni;
            }

            public override bool Equals(object obj) {
                return base.Equals(obj);
            }

            public override int GetHashCode() {
                return base.GetHashCode();
            }
        } // NullableInt

        [Serializable]
        public class NullableFloat : Nullable<float> {
            public NullableFloat() {
            }

            public NullableFloat(float value)
                : base(value) {
            }

            public NullableFloat(float? value)
                : base(value) {
            }

            public static implicit operator NullableFloat(float? value) {
                return new NullableFloat(value);
            }

            /// <summary>
            /// Uses the same null propagation as NullableInt: an empty wrapper times 2.5 stays
            /// empty.
            /// </summary>
            public static NullableFloat operator *(NullableFloat nf, float val) {
                return new NullableFloat(nf.HasValue ? (float?)(nf.Value * val) : null);
            }

            /// <summary>
            /// Comparison is exact float equality through the base operator.
            /// </summary>
            public static bool operator ==(NullableFloat nf, float val) {
                return (Nullable<float>)nf == val;
            }

            public static bool operator !=(NullableFloat nf, float val) {
                return (Nullable<float>)nf != val;
            }

            public override bool Equals(object obj) {
                return base.Equals(obj);
            }

            public override int GetHashCode() {
                return base.GetHashCode();
            }
        } // NullableFloat

        [Serializable]
        public class NullableBool : Nullable<bool> {
            public NullableBool() {
            }

            public NullableBool(bool value)
                : base(value) {
            }

            public NullableBool(bool? value)
                : base(value) {
            }

            public static implicit operator NullableBool(bool? value) {
                return new NullableBool(value);
            }

            /// <summary>
            /// An empty NullableBool equals neither true nor false, and != is true against both.
            /// </summary>
            public static bool operator ==(NullableBool nb, bool val) {
                return (Nullable<bool>)nb == val;
            }

            public static bool operator !=(NullableBool nb, bool val) {
                return (Nullable<bool>)nb != val;
            }

            public override bool Equals(object obj) {
                return base.Equals(obj);
            }

            public override int GetHashCode() {
                return base.GetHashCode();
            }
        } // NullableBool

        /// <summary>
        /// Only str is serialized and the T? cache is not, so after deserialization the cache is
        /// empty and the first Value read parses str.
        /// </summary>
        [Serializable]
        public class NullableEnumSavedAsString<T> where T : struct {
            public NullableEnumSavedAsString() {
                Debug.Assert(typeof(T).IsEnum, () => ("Type '" + typeof(T).FullName + "' is not an enumeration!"));
                Value = null;
            }

            public NullableEnumSavedAsString(T value) {
                Debug.Assert(typeof(T).IsEnum, () => ("Type '" + typeof(T).FullName + "' is not an enumeration!"));
                Value = value;
            }

            public T? Value {
                get {
                    // Parses only when the cache is empty and str has text. A failed parse leaves
                    // Value null and is retried on every later read; for example, after an enum
                    // member was renamed, Str still shows the old name.
                    if (!value.HasValue && !string.IsNullOrEmpty(str)) {
                        ParseStr();
                    }

                    return value;
                }
                set {
                    this.value = value;
                    // Both fields change together, so Str shows the name just assigned, or an
                    // empty string for null.
                    this.str = this.value.HasValue ? this.value.ToString() : string.Empty;
                }
            }

            public string Str {
                get {
                    return str;
                }
            }

            public void Reset() {
                Value = null;
            }

            public override string ToString() {
                // When empty, shows the stored text inside Null(...), which exposes a name that
                // failed to parse.
                return string.Format("NullableEnumSavedAsString<{0}> ({1})", typeof(T).Name,
                    value.HasValue ? value.Value.ToString() : string.Format("Null({0})", Str));
            }

            /// <summary>
            /// Any exception from Enum.Parse, such as for text that names no member, is swallowed
            /// and leaves the cache null.
            /// </summary>
            void ParseStr() {
                try {
                    value = (T)Enum.Parse(typeof(T), str);
                }
                catch {
                    value = null;
                }
            }

            [SerializeField] string str;

            T? value;
        } // NullableEnumSavedAsString<T>

        /// <summary>
        /// Unlike NullableEnumSavedAsString, this holder never returns null: an unparsable or
        /// missing str reads as default(T) and is reported through IsError.
        /// </summary>
        [Serializable]
        public class EnumSavedAsString<T> where T : struct {
            /// <summary>
            /// With str still null, the first read makes Enum.Parse throw, which is caught, so a
            /// default-constructed holder has IsError true and Value default(T).
            /// </summary>
            public EnumSavedAsString() {
                Debug.Assert(typeof(T).IsEnum, () => ("Type '" + typeof(T).FullName + "' is not an enumeration!"));
                value = null;
            }

            public EnumSavedAsString(T value) {
                Debug.Assert(typeof(T).IsEnum, () => ("Type '" + typeof(T).FullName + "' is not an enumeration!"));
                Value = value;
            }

            public string Str {
                get {
                    return str;
                }
            }

            public T Value {
                get {
                    if (!value.HasValue) {
                        ParseStr();
                    }

                    return value != null ? value.Value : default(T);
                }
                set {
                    this.value = value;
                    this.str = this.value.HasValue ? this.value.ToString() : string.Empty;
                }
            }

            /// <summary>
            /// Triggers the same lazy parse as Value, so it gives the same result whether checked
            /// before or after reading Value.
            /// </summary>
            public bool IsError {
                get {
                    if (!value.HasValue) {
                        ParseStr();
                    }

                    return !value.HasValue;
                }
            }

            public override string ToString() {
                return IsError ? string.Format("Error({0})", str) : value.ToString();
            }

            void ParseStr() {
                try {
                    value = (T)Enum.Parse(typeof(T), str);
                }
                catch (Exception) {
                    value = null;
                }
            }

            [SerializeField] string str;

            T? value = null;
        } // EnumSavedAsString<T>

        /// <summary>
        /// Holds a value for timer seconds of Time.time after each assignment, with no background
        /// work.
        /// </summary>
        public class TimedNullable<T> where T : struct, IComparable {
            public TimedNullable(float timer) {
                this.timer = timer;
            }

            public T? Nullable {
                get {
                    // Expiry is checked only on read, with a strict comparison: with timer 2 set
                    // at time 10, a read at 12.0 still returns the value and one at 12.01 returns
                    // null.
                    if (value.HasValue && Time.time > endTime) {
                        value = null;
                    }

                    return value;
                }
                set {
                    this.value = value;
                    // Each non-null assignment restarts the countdown; assigning null clears the
                    // deadline.
                    endTime = this.value.HasValue ? Time.time + timer : (float?)null;
                }
            }

            public T NullableOrDefault {
                get {
                    // Reads through Nullable, so an expired value yields default(T).
                    return Nullable ?? default(T);
                }
            }

            public override string ToString() {
                var value = Nullable;
                return value.HasValue ? string.Format("{0}({1})", value.Value, endTime.HasValue ? (endTime.Value - Time.time).ToString() : "None") : "Null";
            }

            readonly float timer;
            T? value;
            float? endTime;
        } // TimedNullable<T>

        /// <summary>
        /// Uses the same countdown as TimedNullable for a class reference. After expiry, endTime
        /// stays in the past, so the getter keeps returning null until a new non-null reference is
        /// assigned.
        /// </summary>
        public class TimedReference<T> where T : class {
            public TimedReference(float timer) {
                this.timer = timer;
            }

            public T Reference {
                get {
                    if (endTime.HasValue && Time.time > endTime.Value) {
                        reference = null;
                    }

                    return reference;
                }
                set {
                    reference = value;
                    endTime = reference != null ? Time.time + timer : (float?)null;
                }
            }

            public override string ToString() {
                return reference != null ? string.Format("{0}({1})", reference, endTime.HasValue ? (endTime.Value - Time.time).ToString() : "None") : "Null";
            }

            readonly float timer;
            float? endTime = null;
            T reference = null;
        } // TimedReference<T>

        /// <summary>
        /// Uses bit values so channels combine with |; for example, SceneReference | Resources is
        /// 3.
        /// </summary>
        [Flags]
        [Channels]
        public enum Channel {
            SceneReference = 1 << 0,
            Resources = 1 << 1,
        } // Channel
    } // Types

    namespace Resource {
        /// <summary>
        /// The constructor rejects a null type with ArgumentNullException and any type not
        /// assignable to UnityEngine.Object with ArgumentException, so the readonly Type is never
        /// null and is always an Object type.
        /// </summary>
        public class TypeAttribute : PropertyAttribute {
            public TypeAttribute(Type type) {
                if (type == null) {
                    throw new ArgumentNullException("type");
                }

                if (!typeof(UnityEngine.Object).IsAssignableFrom(type)) {
                    throw new ArgumentException(string.Format("Type does not derive from {0}!", typeof(UnityEngine.Object).FullName),
                                                "type");
                }

                this.type = type;
            }

            public Type Type {
                get {
                    return type;
                }
            }

            readonly Type type;
        } //attribute TypeAttribute
    } // namespace Resource
} // namespace HardCore.Unity
