/*
 * Blackboard value that points at a table row by three ids (database, table and row) and keeps the
 * linked Row beside them. A deserialized reference holds only the ids. Resolve or Refresh then
 * look the row up through the base elements, and Refresh asks the resolve workshop for another
 * resolution when the lookup fails. Equality compares linked rows, not ids.
 */
using System;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	[SerializableName( "BR" )]
	internal class Reference : Value, IHasDependency
	{
		/// <summary>
		/// One shared instance from the parameterless constructor serves as Default for every
		/// reference.
		/// </summary>
		private static Reference sDefault = new Reference();

		private readonly Spuid database;
		private readonly Spuid table;
		private readonly Spuid row;

		private Row value;

		public Reference() { }

		public Reference( Row row )
		{
			value = row;
			// The ids are copied from the row here, so serialization and ToString can use them
			// later; a null row sets all three to Spuid.Null.
			if( value != null ) { database = value.Table.Database.Spuid; table = value.Table.Spuid; this.row = value.Spuid; }
			else { database = Spuid.Null; table = Spuid.Null; this.row = Spuid.Null; }
		}

		public override Value Default { get { return sDefault; } }

		/// <summary>
		/// Two unresolved references compare equal, since both linked rows are null.
		/// </summary>
		public override bool Equals( Value value ) { return value is Reference && this.value == ((Reference) value).value; }
		/// <summary>
		/// Always false, so a Contains test never matches a reference.
		/// </summary>
		public override bool ContainsValue( Value value ) { return false; }

		public override string ToString()
		{
			bool isNull = (database == Spuid.Null || table == Spuid.Null) || row == Spuid.Null;
			// Not Found! appears only when all three ids are set but no row is linked, as before
			// resolution or after a failed lookup.
			string notFound = isNull || value != null ? "" : " Not Found!";
			string tableStr = isNull ? "Null" : string.Format( "Database: {0}; Table: {1}; Row: {2}", database, table, row );
			return string.Format( "{0}{1} ({2})", GetType().Name, notFound, tableStr );
		}


		public static implicit operator Row( Reference reference ) { return (Value) reference != null ? reference.value : null; }

		public override T As<T>() { return value as T; }


		internal override void SerializeValue( SerializationBuffer buffer )
		{
			// Only the null flag is written for an empty reference; the ids come from the live
			// row when linked, otherwise from the stored fields.
			bool isNull = value == null && (database == Spuid.Null || table == Spuid.Null || row == Spuid.Null);
			buffer.Set( SerializationLabels.NullLabel, isNull );
			if( !isNull )
			{
				buffer.Set( SerializationLabels.DatabaseLabel, value != null ? value.Table.Database.Spuid : database );
				buffer.Set( SerializationLabels.TableLabel, value != null ? value.Table.Spuid : table );
				buffer.Set( SerializationLabels.RowLabel, value != null ? value.Spuid : row );
			}
		}

		/// <summary>
		/// Reads back what SerializeValue wrote; the row stays unlinked until Resolve or Refresh
		/// runs.
		/// </summary>
		private Reference( SerializationBuffer buffer )
		{
			bool isNull = buffer.Get<bool>( SerializationLabels.NullLabel );
			if( !isNull ) { database = buffer.Get<Spuid>( SerializationLabels.DatabaseLabel ); table = buffer.Get<Spuid>( SerializationLabels.TableLabel ); row = buffer.Get<Spuid>( SerializationLabels.RowLabel ); }
		}

		bool IHasDependency.Resolve( SerializationElements baseElements )
		{
			// With any id missing there is nothing to look up, so the reference counts as
			// resolved.
			if( database != Spuid.Null && table != Spuid.Null && row != Spuid.Null )
			{
				Database databaseValue = baseElements.Get<Database>( database );
				if( databaseValue != null ) { Table tableValue = databaseValue.GetTable( table ); if( tableValue != null ) { value = tableValue.GetRow( row ); } }

				Debug.Log( Channels.Resolution, () => string.Format( "Resolution from base elements: {0}\n\t{1}", baseElements, this ) );

				// False tells the caller the row was not found among the base elements.
				return value != null;
			}

			return true;
		}

		void IHasDependency.Refresh( IResolveWorkshop resolveWorkshop, SerializationElements baseElements )
		{
			if( database != Spuid.Null && table != Spuid.Null && row != Spuid.Null )
			{
				Database databaseValue = baseElements.Get<Database>( database );
				Table tableValue = databaseValue != null ? databaseValue.GetTable( table ) : null;
				// Unlike Resolve, a failed lookup here overwrites any earlier link with null and
				// hands the reference back to the workshop to be resolved again.
				value = tableValue != null ? tableValue[row] : null;
				if( value == null ) { Debug.Log( Channels.Serialization | Channels.Resolution, () => string.Format( "Refresh cleared value from base elements: {0}\n\t{1}", baseElements, this ) ); resolveWorkshop.RequiresResolution( this ); }
			}
		}


		/// <summary>
		/// Always throws, so LessThan and the other ordering tests throw NotSupportedException on a
		/// reference instead of returning false.
		/// </summary>
		public override int CompareTo( object obj ) { string message = Debug.Error( "Unable to compare {0} types!", GetType().FullName ); throw new NotSupportedException( message ); }

		protected override object Get { get { return value; } }
	}
}
