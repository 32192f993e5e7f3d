/*
 * Holds one table's rows keyed by Spuid in an ordered dictionary and is the root of a Query chain.
 * Get hands back a fresh list of all rows, which each Where stage then trims. New draws each row's
 * Spuid from the database's source, and serialization writes the table's Spuid and its rows.
 */
using System;
using System.Collections.Generic;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	/// <summary>
	/// Rows in the order they were made; Delete and serialization keep that order.
	/// </summary>
	[SerializableName( "TB" )]
	public class Table : Query, ISerializable, ISpuid
	{
		private readonly Database database;
		private readonly Spuid spuid;
		private readonly Collections.Generic.OrderedDictionary<Spuid, Row> rows;

		internal Table( Database database, Spuid spuid )
		{
			this.database = database;
			this.spuid = spuid;
			rows = new Collections.Generic.OrderedDictionary<Spuid, Row>();
		}

		private Table( SerializationBuffer buffer, Database database )
		{
			this.database = database;
			spuid = buffer.Get<Spuid>( SerializationLabels.SpuidLabel );
			rows = buffer.GetOrderedDictionary<Spuid, Row>( SerializationLabels.RowsLabel, null, new object[] { this } );
		}

		public Row New()
		{
			Row row = new Row( this, database.SpuidSource.NewSpuid() );
			rows.Add( row.Spuid, row );
			return row;
		}

		/// <summary>
		/// Null is ignored.
		/// </summary>
		public void Delete( Row row )
		{
			if( row != null ) { rows.Remove( row.Spuid ); }
		}

		public int Count { get { return rows.Count; } }

		/// <summary>
		/// Building a new list on each call is what lets a caller delete rows from the table while
		/// looping over the result.
		/// </summary>
		public override List<Row> Get() { return new List<Row>( rows.Values ); }

		internal Spuid Spuid { get { return spuid; } }
		Spuid ISpuid.Spuid { get { return spuid; } }

		internal Database Database { get { return database; } }

		/// <summary>
		/// Null when the table has no row with the Spuid.
		/// </summary>
		internal Row GetRow( Spuid spuid )
		{
			Row row;
			return rows.TryGetValue( spuid, out row ) ? row : null;
		}

		/// <summary>
		/// Uses the same lookup as GetRow, so an unknown Spuid gives null rather than throwing.
		/// </summary>
		internal Row this[Spuid spuid] { get { return GetRow( spuid ); } }

		void ISerializable.Serialize( SerializationBuffer buffer )
		{
			buffer.Set( SerializationLabels.SpuidLabel, spuid );
			buffer.SetOrderedDictionary( SerializationLabels.RowsLabel, rows );
		}
	}
}
