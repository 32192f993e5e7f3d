using System;
using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	/// <summary>
	/// Base class for a Blackboard Value
	/// </summary>
	[SerializableName("BV")]
	public abstract class Value : IGettable, ISerializable, IComparable
	{
		#region Abstract Properties and Methods of Value

		/// <summary>
		/// Get the default Value of this type
		/// </summary>
		public abstract Value Default { get; }

		/// <summary>
		/// Check if this Value is the same as another
		/// </summary>
		/// <param name="value">
		/// The Value to compare against
		/// </param>
		public abstract bool Equals(Value value);

		/// <summary>
		/// Check if this Value holds the same entry as another
		/// </summary>
		/// <param name="value">
		/// The Value containing the entry to compare against
		/// </param>
		/// <returns>
		/// <c>true</c> if the value is stored in the same Row, <c>false</c> otherwise
		/// </returns>
		public abstract bool ContainsValue(Value value);

		/// <summary>
		/// Get the wrapped value
		/// </summary>
		protected abstract object Get { get; }

		/// <summary>
		/// Serialize the contained Value
		/// </summary>
		/// <param name="buffer">
		/// The Buffer to serialize to
		/// </param>
		internal abstract void SerializeValue(SerializationBuffer buffer);

		/// <summary>
		/// Compare to another object
		/// </summary>
		/// <param name="obj">
		/// The object to compare to
		/// </param>
		/// <returns>
		/// -1 if this value is less, 0 if it is equal, or 1 if it is greater
		/// </returns>
		public abstract int CompareTo(object obj);

		#endregion // Abstract Properties and Methods

		#region Virtual Methods of Object

		/// <summary>
		/// Any non-Value, including null, is unequal; otherwise the subclass's own Equals(Value)
		/// decides.
		/// </summary>
		public override bool Equals(object obj)
		{
			var value = obj as Value;

			// The cast to object keeps this null check from calling the overloaded == operator.
			if ((object)value == null)
			{
				return false;
			}

			return Equals(value);
		}

		/// <summary>
		/// The hash is the base object hash, taken from the instance rather than from the wrapped
		/// value.
		/// </summary>
		public override int GetHashCode()
		{
			return base.GetHashCode();
		}

		#endregion // Virtual Methods of Object

		#region Operators

		/// <summary>
		/// Compare two Values for equality
		/// </summary>
		/// <param name="value1">
		/// The first Value
		/// </param>
		/// <param name="value2">
		/// The second Value
		/// </param>
		/// <returns>
		/// <c>true</c> if the values are equal, <c>false</c> otherwise
		/// </returns>
		public static bool operator ==(Value value1, Value value2)
		{
			// Covers the same instance and also the case where both sides are null.
			if (ReferenceEquals(value1, value2))
			{
				return true;
			}

			// Casting to object tests for null without re-entering this operator; exactly one null
			// side means unequal.
			if (((object)value1 == null) || ((object)value2 == null))
			{
				return false;
			}

			return value1.Equals(value2);
		}

		/// <summary>
		/// Compare two Values for inequality
		/// </summary>
		/// <param name="value1">
		/// The first Value
		/// </param>
		/// <param name="value2">
		/// The second Value
		/// </param>
		/// <returns>
		/// <c>true</c> if the values are not equal, <c>false</c> otherwise
		/// </returns>
		public static bool operator !=(Value value1, Value value2)
		{
			// Defined through == so both operators share the same null handling.
			return !(value1 == value2);
		}

		#endregion // Operators

		#region Public Properties

		/// <summary>
		/// Get the name of this Value type (for debugging)
		/// </summary>
		public string Name
		{
			get { return GetType().Name; }
		}

		/// <summary>
		/// Get the full name of this Value type (for debugging)
		/// </summary>
		public string FullName
		{
			get { return GetType().FullName; }
		}

		#endregion // Public Properties

		#region Object Overrides

		/// <summary>
		/// Get a formatted string representing this Value for editor display
		/// </summary>
		public override string ToString()
		{
			// Shows the type name followed by the wrapped value in parentheses.
			return string.Format("{0} ({1})", GetType().Name, Get);
		}

		#endregion // Object Overrides

		#region Utility Conversion Methods

		/// <summary>
		/// These conversions let raw values be passed wherever a Value is expected; each one
		/// allocates a new wrapper.
		/// </summary>
		public static implicit operator Value(bool b) { return new Bool(b); }

		/// <summary>
		/// int, float and double all become Number.
		/// </summary>
		public static implicit operator Value(int i) { return new Number(i); }

		public static implicit operator Value(float f) { return new Number(f); }

		public static implicit operator Value(double d) { return new Number(d); }

		public static implicit operator Value(string s) { return new Text(s); }

		public static implicit operator Value(System.DateTime dt) { return new DateTime(dt); }

		/// <summary>
		/// A Row converts to a Reference wrapping it, the same mapping GetDefaultValue uses.
		/// </summary>
		public static implicit operator Value(Row row) { return new Reference(row); }

		#endregion // Utility Conversion Methods

		#region Public Methods

		/// <summary>
		/// Gets the wrapped data casted to a class deriving from IGettable.
		/// </summary>
		/// <typeparam name="T">
		/// A class deriving from IGettable
		/// </typeparam>
		/// <returns>
		/// The wrapped data cast to type T, or a null T if the cast fails.
		/// </returns>
		public virtual T As<T>() where T : class, IGettable
		{
			// Returns null instead of throwing when this Value is not a T; the class constraint is
			// what allows the as cast.
			return this as T;
		}

		/// <summary>
		/// Give this Value an opportunity to store its state to a buffer
		/// </summary>
		/// <param name="buffer">
		/// The Buffer to serialize to
		/// </param>
		void ISerializable.Serialize(SerializationBuffer buffer)
		{
			// Routes to SerializeValue, which is internal and abstract, so only types in this
			// assembly can override it and derive from Value.
			SerializeValue(buffer);
		}

		/// <summary>
		/// Create a Test for whether this value equals another
		/// </summary>
		/// <param name="value">
		/// The Value to test equality with
		/// </param>
		/// <returns>
		/// The Test
		/// </returns>
		public static Test Is(Value value)
		{
			// The returned Test holds only the given operand.
			return new Test.Is(value);
		}

		/// <summary>
		/// Create a Test for whether this Value does not equal another
		/// </summary>
		/// <param name="value">
		/// The Value to test inequality with
		/// </param>
		/// <returns>
		/// The Test
		/// </returns>
		public static Test Not(Value value)
		{
			return new Test.Not(value);
		}

		/// <summary>
		/// Create a Test for whether this Value is less than another
		/// </summary>
		/// <param name="value">
		/// The Number to test less-than with
		/// </param>
		/// <returns>
		/// The Test
		/// </returns>
		public static Test LessThan(Number value)
		{
			return new Test.LessThan(value);
		}

		/// <summary>
		/// Create a Test for whether this Value is less than or equal to another
		/// </summary>
		/// <param name="value">
		/// The Number to test less-than-or-equal with
		/// </param>
		/// <returns>
		/// The Test
		/// </returns>
		public static Test LessThanOrEqual(Number value)
		{
			return new Test.LessThanOrEqual(value);
		}

		/// <summary>
		/// Create a Test for whether this Value is greater than another
		/// </summary>
		/// <param name="value">
		/// The Number to test greater-than with
		/// </param>
		/// <returns>
		/// The Test
		/// </returns>
		public static Test GreaterThan(Number value)
		{
			return new Test.GreaterThan(value);
		}

		/// <summary>
		/// Create a Test for whether this Value is greater than or equal to another
		/// </summary>
		/// <param name="value">
		/// The Number to test greater-than-or-equal with
		/// </param>
		/// <returns>
		/// The Test
		/// </returns>
		public static Test GreaterThanOrEqual(Number value)
		{
			return new Test.GreaterThanOrEqual(value);
		}

		/// <summary>
		/// Create a test to determine whether this Value contains a substring.
		/// </summary>
		/// <param name="value">
		/// The Value to test containment with
		/// </param>
		/// <returns>
		/// The Test
		/// </returns>
		public static Test Contains(Text value)
		{
			return new Test.Contains(value);
		}

		/// <summary>
		/// Create a Test to determine whether this Value is in the same group as another
		/// </summary>
		/// <param name="value">
		/// The Value to test group equality with
		/// </param>
		/// <returns>
		/// The Test
		/// </returns>
		public static Test HasInGroup(Value value)
		{
			return new Test.HasInGroup(value);
		}

		#endregion // Public Methods

		#region Factory Methods

		/// <summary>
		/// Private helper to get the Default for any Value Type
		/// </summary>
		/// <param name="type">
		/// The Type of Value to get the default for
		/// </param>
		/// <returns>
		/// The Default instance
		/// </returns>
		internal static Value GetDefaultValue(Type type)
		{
			// Row is accepted as a type and mapped to Reference, matching the implicit conversion
			// from Row.
			if (type == typeof(Row))
			{
				type = typeof(Reference);
			}

			// Checked before Activator so that a non-Value type fails with an ArgumentException
			// that names both types.
			if (!typeof(Value).IsAssignableFrom(type))
			{
				throw new ArgumentException(string.Format("Type {0} is not of type {1}!", type.FullName, typeof(Value).FullName));
			}

			// The type must be concrete and have a public parameterless constructor; the temporary
			// instance is only used to read Default.
			return ((Value)Activator.CreateInstance(type)).Default;
		}

		#endregion // Factory Methods
	}
}
