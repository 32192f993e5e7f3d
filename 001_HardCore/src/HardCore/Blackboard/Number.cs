/*
 * Wraps a float as an immutable blackboard Value. Ints and doubles are converted to float on the
 * way in, so equality and ordering work on the float, and the float is serialized under the value
 * label.
 */
using System;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	/// <summary>
	/// A number, kept as a float.
	/// </summary>
	[SerializableName( "BN" )]
	public class Number : Value
	{
		private static Number sDefault = new Number();

		private readonly float value;

		public Number() { }
		/// <summary>
		/// Not every int fits a float exactly: 16777217 is stored as 16777216.
		/// </summary>
		public Number( int value ) { this.value = value; }
		public Number( float value ) { this.value = value; }
		public Number( double value ) { this.value = (float) value; }

		private Number( SerializationBuffer buffer ) { value = buffer.Get<float>( SerializationLabels.ValueLabel ); }

		public override Value Default { get { return sDefault; } }

		public override bool Equals( Value value ) { return value is Number && this.value == ((Number) value).value; }
		public override bool ContainsValue( Value value ) { return false; }

		/// <summary>
		/// Casts obj to Number, so comparing with any other type throws InvalidCastException.
		/// </summary>
		public override int CompareTo( object obj ) { return value.CompareTo( ((Number) obj).value ); }

		protected override object Get { get { return value; } }

		public static implicit operator Number( int i ) { return new Number( i ); }

		/// <summary>
		/// Truncates toward zero.
		/// </summary>
		public static explicit operator int( Number number ) { return (int) number.value; }

		public static explicit operator float( Number number ) { return number.value; }

		internal override void SerializeValue( SerializationBuffer buffer ) { buffer.Set( SerializationLabels.ValueLabel, value ); }
	}
}
