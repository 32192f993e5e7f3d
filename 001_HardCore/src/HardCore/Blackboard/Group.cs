/*
 * Gives a typed view over the untyped Group value from the internal namespace. Each wrapper holds
 * one inner group, forwards Add and Remove to it, and converts implicitly to and from it as well
 * as to a List of V.
 */
using System;
using System.Collections.Generic;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	public class Group<V> : IGettable
		where V : class, IGettable
	{
		private readonly Group g;

		public Group()
		{
			g = new Group( typeof( V ) );
		}

		public Group( Group g )
		{
			// Rejects an inner group whose ContainedType differs from Value.GetDefaultValue for V.
			if( g.ContainedType != Value.GetDefaultValue( typeof( V ) ) ) { throw new InvalidOperationException( string.Format( "Unable to create {0} from {1}: Invalid element type!", this, g ) ); }

			this.g = g;
		}


		public bool Add( Value v ) { return g.Add( v ); }

		public bool Remove( Value v ) { return g.Remove( v ); }

		public override string ToString()
		{
			Type type = GetType();
			// Cuts the generic arity suffix, so Group`1 over a type named Item prints as
			// Group<Item>.
			return string.Format( "{0}<{1}>", type.Name.Remove( type.Name.LastIndexOf( '`' ) ), type.GetGenericArguments()[0].Name );
		}

		public static implicit operator Value( Group<V> group ) { return group.g; }

		/// <summary>
		/// A null group converts to null.
		/// </summary>
		public static implicit operator Group<V>( Group group ) { return (object) group != null ? new Group<V>( group ) : null; }

		public static implicit operator List<V>( Group<V> group )
		{
			List<V> list = new List<V>();
			// A null group gives an empty list rather than null.
			if( group != null ) { foreach( Value value in group.g ) { list.Add( value.As<V>() ); } }
			return list;
		}


		public virtual T As<T>() where T : class, IGettable { return this as T; }
	}
}
