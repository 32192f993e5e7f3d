/*
 * Keeps a database's named tables and gives each new table a Spuid from the shared source, which
 * is the custodian when the database is read back. Tables are found by name through the indexer or
 * by Spuid through GetTable. Serialization writes the Spuid and the name-to-table dictionary.
 */
using System;
using System.Collections.Generic;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	/// <summary>
	/// Named tables; a table is created the first time its name is asked for.
	/// </summary>
	[SerializableName( "DB" )]
	public class Database : ISerializable, ISpuid
	{
		private readonly ISpuidSource spuidSource;
		private readonly Spuid spuid;
		private readonly Dictionary<string, Table> tables;

		internal Database( ISpuidSource spuidSource, Spuid spuid )
		{
			this.spuidSource = spuidSource;
			this.spuid = spuid;
			tables = new Dictionary<string, Table>();
		}

		private Database( SerializationBuffer buffer, Custodian custodian )
		{
			spuidSource = custodian;
			spuid = buffer.Get<Spuid>( SerializationLabels.SpuidLabel );
			tables = buffer.GetDictionary<string, Table>( SerializationLabels.TableLabel, null, new object[] { this } );
		}

		public Table this[string name]
		{
			get
			{
				Table table;
				// Asking for an unknown name creates and keeps an empty table, so the getter does
				// not return null and a new name always adds a table.
				if( !tables.TryGetValue( name, out table ) ) { table = new Table( this, spuidSource.NewSpuid() ); tables[name] = table; }
				return table;
			}
		}

		internal Spuid Spuid { get { return spuid; } }
		Spuid ISpuid.Spuid { get { return spuid; } }

		internal ISpuidSource SpuidSource { get { return spuidSource; } }

		/// <summary>
		/// Null when no table of this database has the Spuid.
		/// </summary>
		internal Table GetTable( Spuid spuid )
		{
			// A linear scan over every table, since the dictionary is keyed by name and not by
			// Spuid.
			foreach( Table table in tables.Values ) { if( table.Spuid == spuid ) { return table; } }
			return null;
		}

		void ISerializable.Serialize( SerializationBuffer buffer )
		{
			buffer.Set( SerializationLabels.SpuidLabel, spuid );
			buffer.SetDictionary( SerializationLabels.TableLabel, tables );
		}
	}
}
