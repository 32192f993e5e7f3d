using System;

namespace HardCore.Blackboard.Internal
{
	/// <summary>
	/// Hands out Spuids in sequence. The seed picks the upper bits of the first one, so custodians
	/// with different seeds (below 4096) never hand out the same Spuid before 2^20 ids each; the
	/// state saved is the last Spuid handed out, so a restored factory carries on past it.
	/// </summary>
	[SerializableName( "SPF" )]
	internal class SpuidFactory : ISerializable, ISpuidSource
	{
		private const int SeedShift = 20;

		private uint last;

		public SpuidFactory( uint seed ) { last = seed << SeedShift; }

		private SpuidFactory( SerializationBuffer buffer ) { last = buffer.Get<uint>( SerializationLabels.SeedLabel ); }

		public Spuid NewSpuid() { return new Spuid( ++last ); }

		void ISerializable.Serialize( SerializationBuffer buffer ) { buffer.Set( SerializationLabels.SeedLabel, last ); }
	}
}
