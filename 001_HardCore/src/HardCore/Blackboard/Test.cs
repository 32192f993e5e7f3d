/*
 * Defines predicates over blackboard values: each nested test stores one operand when it is built,
 * and Match checks a candidate against that operand. Every test except Not rejects a null
 * candidate, while Not accepts one. The ordering tests use the candidate's CompareTo with the
 * stored Number and look only at the sign of the result.
 */
using System;

namespace HardCore.Blackboard
{
	public abstract class Test
	{
		internal class Is : Test
		{
			private readonly Value value;
			public Is( Value value ) { this.value = value; }
			/// <summary>
			/// Equals is called on the candidate, so the candidate's type decides what counts as
			/// equal.
			/// </summary>
			public override bool Match( Value value ) { return value != null && value.Equals( this.value ); }
		}

		internal class Not : Test
		{
			private readonly Value value;
			public Not( Value value ) { this.value = value; }
			/// <summary>
			/// Exact negation of Is, so a null candidate matches.
			/// </summary>
			public override bool Match( Value value ) { return value == null || !value.Equals( this.value ); }
		}

		internal class LessThan : Test
		{
			private readonly Number number;
			public LessThan( Number number ) { this.number = number; }
			/// <summary>
			/// A candidate whose CompareTo throws, such as a Reference, makes Match throw rather
			/// than return false.
			/// </summary>
			public override bool Match( Value value ) { return value != null && value.CompareTo( number ) < 0; }
		}

		internal class LessThanOrEqual : Test
		{
			private readonly Number number;
			public LessThanOrEqual( Number number ) { this.number = number; }
			public override bool Match( Value value ) { return value != null && value.CompareTo( number ) <= 0; }
		}

		internal class GreaterThan : Test
		{
			private readonly Number number;
			public GreaterThan( Number number ) { this.number = number; }
			public override bool Match( Value value ) { return value != null && value.CompareTo( number ) > 0; }
		}

		internal class GreaterThanOrEqual : Test
		{
			private readonly Number number;
			public GreaterThanOrEqual( Number number ) { this.number = number; }
			public override bool Match( Value value ) { return value != null && value.CompareTo( number ) >= 0; }
		}

		internal class Contains : Test
		{
			private readonly Text text;
			public Contains( Text text ) { this.text = text; }
			/// <summary>
			/// The candidate's ContainsValue decides the match, so any type that returns false
			/// there never matches.
			/// </summary>
			public override bool Match( Value value ) { return value != null && value.ContainsValue( text ); }
		}

		internal class HasInGroup : Test
		{
			private readonly Value value;
			public HasInGroup( Value value ) { this.value = value; }

			public override bool Match( Value value ) { return false; }
		}

		public abstract bool Match( Value value );
	}
}
