/*
 * Wraps a System.DateTime as an immutable blackboard Value that compares by value, reports no
 * contained values, and is written as seven integer fields from year down to millisecond. Reading
 * it back rebuilds the time from those fields, so anything finer than a millisecond is dropped and
 * the Kind comes back Unspecified.
 */
using System;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	/// <summary>
	/// A point in time, kept to the millisecond.
	/// </summary>
	[SerializableName( "BD" )]
	public class DateTime : Value
	{
		/// <summary>
		/// Shared Default for every DateTime, holding default(System.DateTime), the smallest value
		/// the type allows.
		/// </summary>
		private static DateTime sDefault = new DateTime();

		private readonly System.DateTime value;

		public DateTime() { }
		public DateTime( System.DateTime value ) { this.value = value; }

		private DateTime( SerializationBuffer buffer )
		{
			value = new System.DateTime( buffer.Get<int>( SerializationLabels.YearLabel ), buffer.Get<int>( SerializationLabels.MonthLabel ), buffer.Get<int>( SerializationLabels.DayLabel ),
			                             buffer.Get<int>( SerializationLabels.HourLabel ), buffer.Get<int>( SerializationLabels.MinuteLabel ), buffer.Get<int>( SerializationLabels.SecondLabel ),
			                             buffer.Get<int>( SerializationLabels.MillisecondLabel ) );
		}

		public override Value Default { get { return sDefault; } }

		public override bool Equals( Value value ) { return value is DateTime && this.value == ((DateTime) value).value; }
		public override bool ContainsValue( Value value ) { return false; }

		public override int CompareTo( object obj ) { return value.CompareTo( ((DateTime) obj).value ); }

		protected override object Get { get { return value; } }

		/// <summary>
		/// Writes calendar parts rather than ticks: a time of 12:30:15.7504 is written with
		/// millisecond 750, and the extra 0.4 ms is lost after reading back.
		/// </summary>
		internal override void SerializeValue( SerializationBuffer buffer )
		{
			buffer.Set( SerializationLabels.YearLabel, value.Year );
			buffer.Set( SerializationLabels.MonthLabel, value.Month );
			buffer.Set( SerializationLabels.DayLabel, value.Day );
			buffer.Set( SerializationLabels.HourLabel, value.Hour );
			buffer.Set( SerializationLabels.MinuteLabel, value.Minute );
			buffer.Set( SerializationLabels.SecondLabel, value.Second );
			buffer.Set( SerializationLabels.MillisecondLabel, value.Millisecond );
		}
	}
}
