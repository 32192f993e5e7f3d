using System;
using System.Collections;
using System.Collections.Generic;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	/// <summary>
	/// Ordered Values of one type, duplicates allowed. The type is fixed at construction or by the
	/// first Value added, and is kept (as its default Value) when the group is empty.
	/// </summary>
	[SerializableName( "BG" )]
	public class Group : Value, IEnumerable<Value>
	{
		private static Group sDefault = new Group();

		private readonly List<Value> values = new List<Value>();
		private Value containedType;

		public Group() { }

		public Group( Type type ) { containedType = GetDefaultValue( type ); }

		public Group( IEnumerable<Value> values ) { foreach( Value value in values ) { Add( value ); } }

		private Group( SerializationBuffer buffer )
		{
			bool isUntyped = buffer.Get<bool>( SerializationLabels.NullLabel );
			if( !isUntyped ) { containedType = buffer.Get<Value>( SerializationLabels.TypeLabel ); }
			values = buffer.GetList<Value>( SerializationLabels.ListLabel );
		}

		public Value ContainedType { get { return containedType; } }

		/// <summary>
		/// False, and nothing added, when the Value is of another type than the group's.
		/// </summary>
		public bool Add( Value value )
		{
			if( (object) containedType == null ) { containedType = value.Default; }
			else if( value.GetType() != containedType.GetType() ) { return false; }
			values.Add( value );
			return true;
		}

		/// <summary>
		/// Removes the first equal Value.
		/// </summary>
		public bool Remove( Value value )
		{
			int index = values.FindIndex( element => element.Equals( value ) );
			if( index < 0 ) { return false; }
			values.RemoveAt( index );
			return true;
		}

		/// <summary>
		/// The elements that are (or, for references, lead to) a T.
		/// </summary>
		public IEnumerable<T> FindAll<T>() where T : class, IGettable
		{
			foreach( Value value in values ) { T t = value.As<T>(); if( t != null ) { yield return t; } }
		}

		/// <summary>
		/// For T = Group&lt;V&gt; a typed view of this group, or null when V is not its type.
		/// </summary>
		public override T As<T>()
		{
			Type type = typeof( T );
			if( type.IsGenericType && type.GetGenericTypeDefinition() == typeof( Group<> ) && containedType == GetDefaultValue( type.GetGenericArguments()[0] ) )
			{
				return (T) Activator.CreateInstance( type, this );
			}
			return base.As<T>();
		}

		public override Value Default { get { return sDefault; } }

		public override bool Equals( Value value )
		{
			Group group = value as Group;
			if( (object) group == null || group.values.Count != values.Count ) { return false; }
			for( int i = 0; i < values.Count; ++i ) { if( !values[i].Equals( group.values[i] ) ) { return false; } }
			return true;
		}

		public override bool ContainsValue( Value value ) { return values.Exists( element => element.Equals( value ) ); }

		public override int CompareTo( object obj ) { string message = Debug.Error( "Unable to compare {0} types!", GetType().FullName ); throw new NotSupportedException( message ); }

		protected override object Get { get { return string.Join( ", ", values ); } }

		public IEnumerator<Value> GetEnumerator() { return values.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

		internal override void SerializeValue( SerializationBuffer buffer )
		{
			buffer.Set( SerializationLabels.NullLabel, (object) containedType == null );
			if( (object) containedType != null ) { buffer.Set( SerializationLabels.TypeLabel, containedType ); }
			buffer.SetList( SerializationLabels.ListLabel, values );
		}
	}
}
