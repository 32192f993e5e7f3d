using System;
using System.Collections.Generic;

namespace HardCore.Blackboard
{
	/// <summary>
	/// The rows of a table that pass every test added with Where, in the table's order.
	/// </summary>
	public class Query
	{
		private readonly Query source;
		private readonly string column;
		private readonly Test test;

		/// <summary>
		/// For Table: a query without tests over its own rows.
		/// </summary>
		internal Query() { }

		private Query( Query source, string column, Test test )
		{
			this.source = source;
			this.column = column;
			this.test = test;
		}

		public Query Where( string column, Value value ) { return new Query( this, column, Value.Is( value ) ); }

		public Query Where( string column, Test test ) { return new Query( this, column, test ); }

		/// <summary>
		/// A new list each call, so the caller may delete rows while going through it.
		/// </summary>
		public virtual List<Row> Get()
		{
			List<Row> rows = source.Get();
			rows.RemoveAll( row => !test.Match( row.Get( column ) ) );
			return rows;
		}

		/// <summary>
		/// Null when no row passes.
		/// </summary>
		public Row First()
		{
			foreach( Row row in Get() ) { return row; }
			return null;
		}
	}
}
