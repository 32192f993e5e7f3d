/*
 * Wraps a bool as an immutable blackboard Value: it equals only another Bool holding the same
 * bool, reports no contained values, converts implicitly back to bool, and writes and reads its
 * one field under the value label.
 */
using System;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	[SerializableName( "BB" )]
	public class Bool : Value
	{
		/// <summary>
		/// One shared false instance, handed out by Default for every Bool.
		/// </summary>
		private static Bool sDefault = new Bool();

		private readonly bool value;

		public Bool() { }
		public Bool( bool value ) { this.value = value; }

		private Bool( SerializationBuffer buffer ) { value = buffer.Get<bool>( SerializationLabels.ValueLabel ); }

		public override Value Default { get { return sDefault; } }

		public override bool Equals( Value value ) { return value is Bool && this.value == ((Bool) value).value; }
		public override bool ContainsValue( Value value ) { return false; }

		public override int CompareTo( object obj ) { return value.CompareTo( ((Bool) obj).value ); }

		protected override object Get { get { return value; } }

		public static implicit operator bool( Bool b ) { return b.value; }

		internal override void SerializeValue( SerializationBuffer buffer ) { buffer.Set( SerializationLabels.ValueLabel, value ); }
	}
}
