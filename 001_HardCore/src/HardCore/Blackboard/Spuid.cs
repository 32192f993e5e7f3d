using System;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	/// <summary>
	/// Identifier of a database, table or row, unique within the custodian that handed it out.
	/// </summary>
	[SerializableName( "SP" )]
	public struct Spuid : ISerializable
	{
		private readonly uint value;

		/// <summary>
		/// 0, the same as default(Spuid); never handed out.
		/// </summary>
		public static Spuid Null { get { return new Spuid(); } }

		internal Spuid( uint value ) { this.value = value; }

		private Spuid( SerializationBuffer buffer ) { value = buffer.Get<uint>( SerializationLabels.SpuidLabel ); }

		public uint Value { get { return value; } }

		public static bool operator ==( Spuid spuid1, Spuid spuid2 ) { return spuid1.value == spuid2.value; }
		public static bool operator !=( Spuid spuid1, Spuid spuid2 ) { return spuid1.value != spuid2.value; }

		public override bool Equals( object obj ) { return obj is Spuid && ((Spuid) obj).value == value; }
		public override int GetHashCode() { return value.GetHashCode(); }
		public override string ToString() { return value.ToString(); }

		void ISerializable.Serialize( SerializationBuffer buffer ) { buffer.Set( SerializationLabels.SpuidLabel, value ); }
	}
}
