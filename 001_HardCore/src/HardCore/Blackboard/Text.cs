using System;
using System.Text;

using HardCore.Blackboard.Internal;

namespace HardCore.Blackboard
{
	[SerializableName( "BT" )]
	public class Text : Value
	{
		private static Text sDefault = new Text();

		/// <summary>
		/// The buffer ends data at a newline and skips blanks before it, so the string is written
		/// after this mark with backslashes and newlines escaped.
		/// </summary>
		private const char Mark = '"';

		private readonly string value;

		public Text() : this( string.Empty ) { }

		public Text( string value ) { this.value = value; }

		private Text( SerializationBuffer buffer )
		{
			bool isNull = buffer.Get<bool>( SerializationLabels.NullLabel );
			if( !isNull ) { value = Unescape( buffer.GetFromLine<string>( SerializationLabels.ValueLabel ) ); }
		}

		public override Value Default { get { return sDefault; } }

		/// <summary>
		/// Ordinal comparison of the strings.
		/// </summary>
		public override bool Equals( Value value ) { return value is Text && string.Equals( this.value, ((Text) value).value ); }

		/// <summary>
		/// Whether the other Text is a substring of this one.
		/// </summary>
		public override bool ContainsValue( Value value ) { return value is Text && this.value != null && ((Text) value).value != null && this.value.Contains( ((Text) value).value ); }

		public override int CompareTo( object obj ) { return string.CompareOrdinal( value, ((Text) obj).value ); }

		protected override object Get { get { return value; } }

		/// <summary>
		/// A null Text gives a null string.
		/// </summary>
		public static implicit operator string( Text text ) { return (object) text != null ? text.value : null; }

		public static implicit operator Text( string s ) { return new Text( s ); }

		internal override void SerializeValue( SerializationBuffer buffer )
		{
			buffer.Set( SerializationLabels.NullLabel, value == null );
			if( value != null ) { buffer.Set( SerializationLabels.ValueLabel, Mark + value.Replace( "\\", "\\\\" ).Replace( "\n", "\\n" ) ); }
		}

		private static string Unescape( string data )
		{
			StringBuilder builder = new StringBuilder( data.Length );
			// Starts after the mark; a backslash takes the next character as escaped.
			for( int i = 1; i < data.Length; ++i )
			{
				char c = data[i];
				if( c == '\\' && i + 1 < data.Length ) { c = data[++i] == 'n' ? '\n' : data[i]; }
				builder.Append( c );
			}
			return builder.ToString();
		}
	}
}
