using System;

namespace HardCore.Blackboard.Internal
{
	/// <summary>
	/// A type deriving from a base type lacks the attribute T that the base type requires.
	/// </summary>
	internal class MissingAttributeException<T> : Exception where T : Attribute
	{
		public MissingAttributeException( Type baseType, Type type )
			: base( string.Format( "Type {0} ({1}) is missing {2}!", type.FullName, baseType.FullName, typeof( T ).Name ) ) { }
	}
}
