using System;
using System.Collections.Generic;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	/// <summary>
	/// Owns the Spuid source of its databases and (de)serializes them. Databases it reads are kept
	/// by Spuid, so that references read later (from the same or another database) resolve to their
	/// rows.
	/// </summary>
	[SerializableName( "CU" )]
	public class Custodian : ISerializable, IResolveWorkshop, ISpuidSource
	{
		private readonly SpuidFactory spuidFactory;

		private readonly List<Database> databases = new List<Database>();
		private readonly List<IHasDependency> unresolved = new List<IHasDependency>();

		public Custodian( uint seed ) { spuidFactory = new SpuidFactory( seed ); }

		private Custodian( SerializationBuffer buffer ) { spuidFactory = buffer.Get<SpuidFactory>( SerializationLabels.SpuidFactoryLabel ); }

		/// <summary>
		/// Restores a custodian from Serialize(): its Spuid source carries on where it stopped.
		/// </summary>
		public static Custodian Deserialize( string serial ) { return new SerializationBuffer( serial ).Get<Custodian>(); }

		public string Serialize()
		{
			SerializationBuffer buffer = new SerializationBuffer( this, SerializationBuffer.CurrentVersion );
			buffer.Set( this );
			return buffer.Text;
		}

		public Database NewDatabase() { return new Database( this, ((ISpuidSource) this).NewSpuid() ); }

		public string Serialize( Database database )
		{
			SerializationBuffer buffer = new SerializationBuffer( this, SerializationBuffer.CurrentVersion );
			buffer.Set( database );
			return buffer.Text;
		}

		/// <summary>
		/// Reads a database, keeps it in place of one with the same Spuid and resolves the
		/// references still pending against all databases kept.
		/// </summary>
		public Database DeserializeDatabase( string serial )
		{
			Database database = new SerializationBuffer( this, serial ).Get<Database>( this );

			databases.RemoveAll( kept => kept.Spuid == database.Spuid );
			databases.Add( database );

			SerializationElements elements = new SerializationElements( databases.ConvertAll( kept => (ISerializable) kept ) );
			unresolved.RemoveAll( target => target.Resolve( elements ) );

			return database;
		}

		void ISerializable.Serialize( SerializationBuffer buffer ) { buffer.Set( SerializationLabels.SpuidFactoryLabel, spuidFactory ); }

		void IResolveWorkshop.RequiresResolution( IHasDependency target ) { unresolved.Add( target ); }

		void IResolveWorkshop.RemoveResolution( IHasDependency target ) { unresolved.Remove( target ); }

		Spuid ISpuidSource.NewSpuid() { return spuidFactory.NewSpuid(); }
	}
}
