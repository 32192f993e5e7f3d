using System;
using System.Collections.Generic;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	/// <summary>
	/// Entries by column name. Rows compare by identity: a Reference read back resolves to the
	/// table's own Row object.
	/// </summary>
	[SerializableName( "RW" )]
	public class Row : IGettable, ISerializable, ISpuid
	{
		private readonly Table table;
		private readonly Spuid spuid;
		private readonly Dictionary<string, Value> entries;

		internal Row( Table table, Spuid spuid )
		{
			this.table = table;
			this.spuid = spuid;
			entries = new Dictionary<string, Value>();
		}

		private Row( SerializationBuffer buffer, Table table )
		{
			this.table = table;
			spuid = buffer.Get<Spuid>( SerializationLabels.SpuidLabel );
			entries = buffer.GetDictionary<string, Value>( SerializationLabels.EntriesLabel );
		}

		/// <summary>
		/// Stores the Value as given; null removes the entry.
		/// </summary>
		public Value this[string column]
		{
			set { if( (object) value != null ) { entries[column] = value; } else { entries.Remove( column ); } }
		}

		/// <summary>
		/// The stored Value, or null when there is none.
		/// </summary>
		public Value Get( string column )
		{
			Value value;
			return entries.TryGetValue( column, out value ) ? value : null;
		}

		/// <summary>
		/// The stored Value as T, or null when there is none or it is not a T.
		/// </summary>
		public T Get<T>( string column ) where T : class, IGettable
		{
			Value value = Get( column );
			return (object) value != null ? value.As<T>() : null;
		}

		public Spuid Spuid { get { return spuid; } }
		Spuid ISpuid.Spuid { get { return spuid; } }

		internal Table Table { get { return table; } }

		public T As<T>() where T : class, IGettable { return this as T; }

		void ISerializable.Serialize( SerializationBuffer buffer )
		{
			buffer.Set( SerializationLabels.SpuidLabel, spuid );
			buffer.SetDictionary( SerializationLabels.EntriesLabel, entries );
		}
	}
}
