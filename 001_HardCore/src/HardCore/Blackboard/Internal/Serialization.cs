using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace HardCore.Blackboard.Internal
{
	// Array means System.Array here, not HardCore.Blackboard.Array.
	using Array = System.Array;

	/// <summary>
	/// Internal class used to manage a mutable String for character-level operations
	/// </summary>
	internal class SerializationString
	{
		#region Constants

		/// <summary>
		/// Starting capacity; growth doubles from here, so capacities run 16, 32, 64 and so on.
		/// </summary>
		private const int MinSize = 16;

		#endregion // Constants

		#region Member Data

		/// <summary>
		/// size is the array capacity and length the count of meaningful characters; slots past
		/// length stay '\0'. One cursor serves both reads and appends.
		/// </summary>
		private char[] text;
		private int size;
		private int length;

		/// <summary>
		/// The insert number of the next append operation
		/// </summary>
		private int index;

		#endregion // Member Data

		#region Constructors

		public SerializationString()
		{
			size = MinSize;
			text = new char[size];
		}

		/// <summary>
		/// Reading buffer: the cursor starts at 0 and capacity is rounded up, e.g. a 40-character
		/// string gets 16, then 32, then 64 slots.
		/// </summary>
		public SerializationString(string text)
		{
			length = text.Length;
			size = FindSize(MinSize, Length);
			this.text = new char[size];
			text.CopyTo(0, this.text, 0, Length);
		}

		#endregion // Constructors

		#region Public Properties

		/// <summary>
		/// Returns the current contents of the Serialization Buffer
		/// </summary>
		public string Text { get { return new string(text, 0, index); } }

		/// <summary>
		/// Returns a Debug friendly peek at what the next 64 or less characters will be
		/// </summary>
		public string DisplayBuffer
		{
			// Capped at 64 characters and at the loaded length, so it stops before the unused
			// padding.
			get { return new string(text, index, Math.Min(Length - index, 64)); }
		}

		public int Length { get { return length; } }

		#endregion // Public Properties

		#region Public Methods

		/// <summary>
		/// Take a substring from the current position until the next specified character
		/// </summary>
		/// <param name="errorLabel">
		/// Label used only for error-reporting
		/// </param>
		/// <param name="delimiter">
		/// The Character to terminate the returned substring
		/// </param>
		/// <returns>
		/// The substring
		/// </returns>
		public string GetString(string errorLabel, char delimiter, bool trimWhitespace = false)
		{
			// Searches the whole array, padding included; because padding is '\0', only a real
			// delimiter can match.
			int substringEnd = Array.IndexOf(text, delimiter, index);

			if (substringEnd < 0)
			{
				string msg = Debug.Error("Failed to find {0} delimiter '{1}' from \"{2}\"!", errorLabel, delimiter, DisplayBuffer);
				throw new InvalidOperationException(msg);
			}

			var retValue = new string(text, index, substringEnd - index);
			// The cursor stays on the delimiter rather than past it, so a following read can still
			// find it; TrimLabel relies on this for the '(' that opens the type.
			index = substringEnd;

			if (trimWhitespace)
			{
				TrimLeadingWhitespace();
			}

			return retValue;
		}

		/// <summary>
		/// Take a substring from the current position until the next specified character or the end of string
		/// </summary>
		/// <param name="errorLabel">
		/// Label used only for error-reporting
		/// </param>
		/// <param name="delimiters">
		/// The Characters to terminate the returned substring
		/// </param>
		/// <returns>
		/// The substring
		/// </returns>
		public string GetString(string errorLabel, char[] delimiters, bool trimWhitespace = false)
		{
			// Starts at the capacity, so with no delimiter present the substring runs to the end
			// of the array.
			int substringEnd = size;
			foreach (char c in delimiters)
			{
				int i = Array.IndexOf(text, c, index);

				// The earliest delimiter found wins, whichever one it is.
				if (i >= 0 && i < substringEnd)
				{
					substringEnd = i;
				}
			}

			var retValue = new string(text, index, substringEnd - index);
			// Unlike the single-delimiter overload, the delimiter itself is consumed.
			index = substringEnd + 1;

			if (trimWhitespace)
			{
				TrimLeadingWhitespace();
			}

			return retValue;
		}

		/// <summary>
		/// Take a bracketed substring from the current position until the next field delimiter or the end of string
		/// </summary>
		/// <param name="startDelimiter">
		/// The Character to mark the start of the substring
		/// </param>
		/// <param name="endDelimiter">
		/// The Character to mark the end of the substring
		/// </param>
		/// <param name="fieldDelimiter">
		/// The Character to mark the current object's data has ended
		/// </param>
		/// <param name="stayOnLine">
		/// true if the end of line (fieldDelimiter) should not be crossed
		/// </param>
		/// <returns>
		/// The substring
		/// </returns>
		public string GetString(string errorLabel, char startDelimiter, char endDelimiter, char fieldDelimiter, bool stayOnLine)
		{
			int substringStart = Array.IndexOf(text, startDelimiter, index);
			int substringEnd = Array.IndexOf(text, endDelimiter, index);
			int nextFieldStart = Array.IndexOf(text, fieldDelimiter, index);

			// An opening delimiter beyond the next field delimiter belongs to a later line, so the
			// read fails. A missing field delimiter gives -1, which also fails whenever an opening
			// delimiter exists.
			if (nextFieldStart < substringStart)
			{
				string msg = Debug.Error("Failed to find valid {0} string with delimiters ['{1}','{2}'] from '{3}'!", errorLabel, startDelimiter, endDelimiter, DisplayBuffer);
				throw new InvalidOperationException(msg);
			}

			// Only the text strictly between the brackets: for "(Foo)" at positions 0 to 4, it is
			// the three characters at 1 to 3.
			var retValue = new string(text, substringStart + 1, substringEnd - substringStart - 1);

			// When the closing bracket ends the line, stayOnLine leaves the cursor on the field
			// delimiter. The next line-delimited read then returns empty data instead of consuming
			// the following line.
			if (stayOnLine && ((substringEnd + 1) >= nextFieldStart))
			{
				index = nextFieldStart;
			}
			else
			{
				// Otherwise step past the closing bracket and skip whitespace, which also crosses
				// a trailing newline into the next field.
				index = substringEnd + 1;
				TrimLeadingWhitespace();
			}

			return retValue;
		}

		/// <summary>
		/// Append text to the buffer
		/// </summary>
		/// <param name="text">
		/// The text to append
		/// </param>
		public void Append(string text)
		{
			// Writes at the cursor, which for a writing buffer equals length. Example: capacity
			// 16, cursor 10, appending 20 characters needs 30, so capacity becomes 32.
			var newSize = FindSize(size, index + text.Length);

			if (newSize > size)
			{
				size = newSize;
				var newText = new char[size];
				// The whole old array is copied, so existing content keeps its positions.
				this.text.CopyTo(newText, 0);
				this.text = newText;
			}

			text.CopyTo(0, this.text, index, text.Length);
			index += text.Length;
			length += text.Length;
		}

		#endregion // Public Methods

		#region Private Helper Methods

		/// <summary>
		/// Find an array size greater than or equal to some requirement
		/// </summary>
		/// <param name="current">The current size</param>
		/// <param name="required">The new, larger required size</param>
		/// <returns>A new size appropriate for use with the requirement</returns>
		private int FindSize(int current, int required)
		{
			// Doubles until the requirement fits; a non-positive current restarts at MinSize, and
			// a requirement at or below current returns current unchanged.
			while (required > current)
			{
				current = (current > 0) ? (current * 2) : MinSize;
			}
			return current;
		}

		/// <summary>
		/// Increment serialization buffer's read index to first non-whitespace character
		/// </summary>
		private void TrimLeadingWhitespace()
		{
			// Skips only '\n', space and tab; '\r' is treated as content.
			while ((text[index] == '\n') || (text[index] == ' ') || (text[index] == '\t'))
			{
				++index;
			}
		}

		#endregion // Private Methods
	}

	/// <summary>
	/// Used to name a Blackboard Value Type.  Its names must be unique because they are used when
	/// serializing a Blackboard to string format.
	/// </summary>
	internal class SerializableNameAttribute : Attribute
	{
		#region Member Data

		private readonly string name;

		#endregion // Member Data

		#region Constructors

		public SerializableNameAttribute(string name)
		{
			this.name = name;
		}

		#endregion // Constructors

		#region Public Properties

		public string Name
		{
			get { return name; }
		}

		#endregion
	}

	/// <summary>
	/// Text format: each field is label(type), then its data, then '\n'. Primitive data sits on the
	/// same line; an ISerializable's header ends its line and its own fields follow. Reads must
	/// request fields in the order they were written.
	/// </summary>
	internal class SerializationBuffer
	{
		#region Constants

		public const int CurrentVersion = 0;

		private const char PreLabelDelimiter = '(';
		private const char PostLabelDelimiter = ')';
		private const char FieldDelimiter = '\n';

		/// <summary>
		/// Ordinary data ends at '(' or '\n'; line data ends only at '\n', so it may contain '('.
		/// </summary>
		private static char[] sFieldDataDelimiters = new char[] { PreLabelDelimiter, FieldDelimiter };
		private static char[] sLineDataDelimiters = new char[] { FieldDelimiter };

		#endregion // Constants

		#region Instance Data

		/// <summary>
		/// Null when built from text alone; it is only needed when reading objects that implement
		/// IHasDependency.
		/// </summary>
		private readonly IResolveWorkshop resolveWorkshop;
		private readonly int version;

		/// <summary>
		/// Replaced by the text constructors; otherwise it is an empty buffer ready for writing.
		/// </summary>
		private SerializationString text = new SerializationString();

		#endregion // Instance Data

		#region Static Data

		/// <summary>
		/// Cache key for deserialization constructors: the target type plus the runtime types of
		/// the extra arguments.
		/// </summary>
		private class ConstructorSignature : IEquatable<ConstructorSignature>
		{
			private readonly Type targetType;
			private readonly Type[] constructorParms;

			public ConstructorSignature(Type targetType, params Type[] constructorParms)
			{
				this.targetType = targetType;
				this.constructorParms = constructorParms;
			}

			/// <summary>
			/// Arrays compare by reference, so parameter types are compared element by element.
			/// Dictionary's default comparer uses this IEquatable implementation.
			/// </summary>
			public bool Equals(ConstructorSignature other)
			{
				if ((targetType == other.targetType) && (constructorParms.Length == other.constructorParms.Length))
				{
					bool equals = true;

					for (int i = 0; i < constructorParms.Length; ++i)
					{
						if (constructorParms[i] != other.constructorParms[i])
						{
							equals = false;
							break;
						}
					}

					return equals;
				}

				return false;
			}

			public override int GetHashCode()
			{
				int hash = targetType.GetHashCode();
				foreach (var parm in constructorParms)
				{
					// Order-sensitive combination; overflow wraps in the default unchecked
					// context.
					hash = (hash * 31) + parm.GetHashCode();
				}
				return hash;
			}
		}

		/// <summary>
		/// Shared by all buffers. Only successful lookups are stored, so a missing constructor is
		/// searched for again on every request.
		/// </summary>
		private static Dictionary<ConstructorSignature, ConstructorInfo> sSerializableConstructors = new Dictionary<ConstructorSignature, ConstructorInfo>();

		private static ConstructorInfo GetDeserializationConstructor(Type type, params object[] parms)
		{
			ConstructorInfo c = null;
			// A null argument throws NullReferenceException here, because its type cannot be
			// taken.
			Type[] signature = Array.ConvertAll(parms, p => p.GetType());
			var lookup = new ConstructorSignature(type, signature);
			if (!sSerializableConstructors.TryGetValue(lookup, out c))
			{
				var serializeParms = new List<Type>(signature);
				// The buffer is always the first constructor parameter, e.g. arguments (int) look
				// for ctor(SerializationBuffer, int).
				serializeParms.Insert(0, typeof(SerializationBuffer));
				c = type.GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, serializeParms.ToArray(), null);

				if (c == null)
				{
					string msg = Debug.Error("Type {0} does not have a deserialization constructor with a signature {0}({1})!",
											 type.FullName,
											 string.Join(",", Array.ConvertAll(serializeParms.ToArray(), t => t.FullName)));
					throw new InvalidOperationException(msg);
				}

				sSerializableConstructors[lookup] = c;
			}

			return c;
		}

		#endregion // Static Data

		#region Constructors

		public SerializationBuffer(IResolveWorkshop resolveWorkshop, int version)
		{
			if (resolveWorkshop == null)
			{
				throw new ArgumentNullException(string.Format("Null {0}!", typeof(IResolveWorkshop).FullName), "resolveWorkshop");
			}

			this.resolveWorkshop = resolveWorkshop;
			this.version = version;
			// The version is the first field written, which is what the text constructor reads
			// first.
			Set(SerializationLabels.VersionLabel, version);
		}

		public SerializationBuffer(string text)
		{
			this.text = new SerializationString(text);
			// The text must start with the version field; any other first field throws here.
			version = Get<int>(SerializationLabels.VersionLabel);
		}

		public SerializationBuffer(IResolveWorkshop resolveWorkshop, string text)
			: this(text)
		{
			// this(text) has already parsed the version, so a null workshop is reported only after
			// parsing.
			if (resolveWorkshop == null)
			{
				throw new ArgumentNullException(string.Format("Null {0}!", typeof(IResolveWorkshop).FullName), "resolveWorkshop");
			}

			this.resolveWorkshop = resolveWorkshop;
		}

		#endregion // Constructors

		#region Public Properties

		/// <summary>
		/// Gets a reference to the underlying string
		/// </summary>
		public string Text { get { return text.Text; } }

		public int Version
		{
			get { return version; }
		}

		#endregion // Public Properties

		#region Set Methods

		/// <summary>
		/// Serialize an ISerializable to a string with an associated label
		/// </summary>
		/// <param name="label">
		/// The Label to use with the serialized value
		/// </param>
		/// <param name="serializableObj">
		/// The ISerializable to serialize
		/// </param>
		public void Set(string label, ISerializable serializableObj)
		{
			// Writes the header line with the object's own type name; the object then appends its
			// fields beneath it.
			text.Append(string.Format("{0}{1}{2}{3}{4}", label, PreLabelDelimiter, SerializationLabels.GetTypeName(serializableObj), PostLabelDelimiter, FieldDelimiter));
			serializableObj.Serialize(this);
		}

		public void Set(ISerializable serializableObj)
		{
			// Unlabelled form: the header begins directly with '('.
			text.Append(string.Format("{0}{1}{2}{3}", PreLabelDelimiter, SerializationLabels.GetTypeName(serializableObj), PostLabelDelimiter, FieldDelimiter));
			serializableObj.Serialize(this);
		}

		/// <summary>
		/// Serialize a boolean to a string with an associated label
		/// </summary>
		/// <param name="label">
		/// The Label to use with the serialized value
		/// </param>
		/// <param name="b">
		/// The Boolean to serialize
		/// </param>
		public void Set(string label, bool b)
		{
			// 'T' or 'F', the only strings the bool read accepts.
			text.Append(string.Format("{0}{1}{2}{3}{4}{5}", label, PreLabelDelimiter, SerializationLabels.GetTypeName<bool>(), PostLabelDelimiter, b ? 'T' : 'F', FieldDelimiter));
		}

		/// <summary>
		/// Serialize a signed integer to a string with an associated label
		/// </summary>
		/// <param name="label">
		/// The Label to use with the serialized value
		/// </param>
		/// <param name="i">
		/// The signed integer to serialize
		/// </param>
		public void Set(string label, int i)
		{
			text.Append(string.Format("{0}{1}{2}{3}{4}{5}", label, PreLabelDelimiter, SerializationLabels.GetTypeName<int>(), PostLabelDelimiter, i, FieldDelimiter));
		}

		/// <summary>
		/// Serialize an unsigned integer to a string with an associated label
		/// </summary>
		/// <param name="label">
		/// The Label to use with the serialized value
		/// </param>
		/// <param name="u">
		/// The unsigned integer to serialize
		/// </param>
		public void Set(string label, uint u)
		{
			text.Append(string.Format("{0}{1}{2}{3}{4}{5}", label, PreLabelDelimiter, SerializationLabels.GetTypeName<uint>(), PostLabelDelimiter, u, FieldDelimiter));
		}

		/// <summary>
		/// Serialize a float to a string with an associated label
		/// </summary>
		/// <param name="label">
		/// The Label to use with the serialized value
		/// </param>
		/// <param name="f">
		/// The Float to serialize
		/// </param>
		public void Set(string label, float f)
		{
			// string.Format uses the current culture, as does Convert.ChangeType when reading, so
			// numbers round-trip only under matching culture settings.
			text.Append(string.Format("{0}{1}{2}{3}{4}{5}", label, PreLabelDelimiter, SerializationLabels.GetTypeName<float>(), PostLabelDelimiter, f, FieldDelimiter));
		}

		/// <summary>
		/// Serialize a string to a string with an associated label
		/// </summary>
		/// <param name="label">
		/// The Label to use with the serialized value
		/// </param>
		/// <param name="s">
		/// The String to serialize
		/// </param>
		public void Set(string label, string s)
		{
			// s is written unescaped; it must not contain '\n' or '(', since ordinary data reads
			// stop at either.
			text.Append(string.Format("{0}{1}{2}{3}{4}{5}", label, PreLabelDelimiter, SerializationLabels.GetTypeName<string>(), PostLabelDelimiter, s, FieldDelimiter));
		}

		#endregion // Set Methods

		#region Get Methods

		/// <summary>
		/// Deserialize an element from this buffer into a type inheriting from ISerializable
		/// </summary>
		/// <typeparam name="T">The type to return</typeparam>
		/// <param name="label">The Label of the element to deserialize</param>
		/// <returns>A new ISerializable object deserialized from the Buffer</returns>
		public T Get<T>(string label, params object[] parms)
		{
			// The label is consumed and checked before the type is read; a mismatch throws.
			TrimLabel(label);
			return Get<T>(parms);
		}

		/// <summary>
		/// Deserialize an element from this buffer into a type inheriting from ISerializable
		/// </summary>
		/// <typeparam name="T">The type to return</typeparam>
		/// <param name="label">The Label of the element to deserialize</param>
		/// <returns>A new ISerializable object deserialized from the Buffer</returns>
		public T GetFromLine<T>(string label, params object[] parms)
		{
			TrimLabel(label);
			return GetFromLine<T>(parms);
		}

		/// <summary>
		/// Deserialize an element from this buffer into a type inheriting from ISerializable
		/// </summary>
		/// <typeparam name="T">The type to return</typeparam>
		/// <returns>A new ISerializable object deserialized from the Buffer</returns>
		public T Get<T>(params object[] parms)
		{
			string typeStr = GetTypeStr();
			var actualType = SerializationLabels.GetNameType(typeStr);

			// Null means SerializationLabels does not know the type name.
			if (actualType == null)
			{
				string msg = Debug.Error("Invalid type specified in buffer '{0}'!", typeStr);
				throw new InvalidOperationException(msg);
			}

			// The stored type may be any type assignable to T, e.g. a subclass read through its
			// base type.
			if (!typeof(T).IsAssignableFrom(actualType))
			{
				string msg = Debug.Error("Type specified in buffer '{0}' cannot be converted to requested type '{1}'!", actualType.FullName, typeof(T).FullName);
				throw new InvalidOperationException(msg);
			}

			return Get<T>(actualType, sFieldDataDelimiters, parms);
		}

		/// <summary>
		/// Deserialize an element from this buffer into a type inheriting from ISerializable
		/// </summary>
		/// <typeparam name="T">The type to return</typeparam>
		/// <returns>A new ISerializable object deserialized from the Buffer</returns>
		public T GetFromLine<T>(params object[] parms)
		{
			// Same as Get<T>, but the type read may stay on its line and the data ends only at
			// '\n'.
			string typeStr = GetTypeStr(true);
			var actualType = SerializationLabels.GetNameType(typeStr);

			if (actualType == null)
			{
				string msg = Debug.Error("Invalid type specified in buffer '{0}'!", typeStr);
				throw new InvalidOperationException(msg);
			}

			if (!typeof(T).IsAssignableFrom(actualType))
			{
				string msg = Debug.Error("Type specified in buffer '{0}' cannot be converted to requested type '{1}'!", actualType.FullName, typeof(T).FullName);
				throw new InvalidOperationException(msg);
			}

			return Get<T>(actualType, sLineDataDelimiters, parms);
		}

		#endregion // Get Methods

		#region List and Dictionary Methods

		/// <summary>
		/// Serialize a collection of an ISerializable type to a string with an associated label
		/// </summary>
		/// <param name="label">
		/// The label to store the list of ISerializables under
		/// </param>
		/// <param name="listOfSerializables">
		/// A List of ISerializables
		/// </param>
		public void SetList<TValue>(string label, List<TValue> listOfSerializables) where TValue : ISerializable
		{
			// The header records TValue's name, then a count field, then one Value field per item;
			// each item still writes its own runtime type.
			text.Append(string.Format("{0}{1}{2}<{3}>{4}{5}", label, PreLabelDelimiter, SerializationLabels.ListLabel, SerializationLabels.GetTypeName<TValue>(), PostLabelDelimiter, FieldDelimiter));
			Set(SerializationLabels.CountLabel, listOfSerializables.Count);
			foreach (var s in listOfSerializables)
			{
				Set(SerializationLabels.ValueLabel, s);
			}
		}

		/// <summary>
		/// Deserialize a list of ISerializable objects (of type T) from a string buffer
		/// </summary>
		/// <typeparam name="T">
		/// The type of objects in the List
		/// </typeparam>
		/// <param name="label">
		/// The Label under which the List was stored
		/// </param>
		/// <returns>
		/// A List of deserialized objects
		/// </returns>
		public List<T> GetList<T>(string label)
		{
			TrimLabel(label);

			string dataStr = GetTypeStr();
			string valueTypeName;

			if (!ParseListType(dataStr, SerializationLabels.ListLabel, out valueTypeName))
			{
				string msg = Debug.Error("Unable to parse type of List from buffer string '{0}'!", dataStr);
				throw new InvalidOperationException(msg);
			}

			// Element names must match exactly; a list written for one element type cannot be read
			// as another, even a base type.
			if (valueTypeName != SerializationLabels.GetTypeName<T>())
			{
				string msg = Debug.Error("List type specified in buffer '{0}' does not match requested type '{1}'!", valueTypeName, typeof(T).Name);
				throw new InvalidOperationException(msg);
			}

			var listOfSerializables = new List<T>();
			// A count of zero or less yields an empty list.
			var count = Get<int>(SerializationLabels.CountLabel);
			for (int i = 0; i < count; ++i)
			{
				var value = Get<T>(SerializationLabels.ValueLabel);
				listOfSerializables.Add(value);
			}

			return listOfSerializables;
		}

		/// <summary>
		/// Serialize a Dictionary of String => ISerializable[TValue]
		/// </summary>
		/// <param name="label">The Label to store the dictionary under</param>
		/// <param name="dictionaryOfSerializables">The Dictionary to serialize</param>
		public void SetDictionary<TValue>(string label, Dictionary<string, TValue> dictionaryOfSerializables) where TValue : ISerializable
		{
			text.Append(string.Format("{0}{1}{2}<{3},{4}>{5}{6}", label, PreLabelDelimiter, SerializationLabels.DictionaryLabel, SerializationLabels.GetTypeName<string>(), SerializationLabels.GetTypeName<TValue>(), PostLabelDelimiter, FieldDelimiter));
			Set(SerializationLabels.CountLabel, dictionaryOfSerializables.Count);
			foreach (var d in dictionaryOfSerializables)
			{
				// Key before value for each pair; the readers rely on this order.
				Set(SerializationLabels.KeyLabel, d.Key);
				Set(SerializationLabels.ValueLabel, d.Value);
			}
		}

		/// <summary>
		/// Serialize a Dictionary[TKey => TValue]
		/// </summary>
		/// <param name="label">
		/// The Label to store the dictionary under
		/// </param>
		/// <param name="dictionaryOfSerializables">
		/// The Dictionary to serialize
		/// </param>
		public void SetDictionary<TKey, TValue>(string label, Dictionary<TKey, TValue> dictionaryOfSerializables) where TKey : ISerializable where TValue : ISerializable
		{
			text.Append(string.Format("{0}{1}{2}<{3},{4}>{5}{6}", label, PreLabelDelimiter, SerializationLabels.DictionaryLabel, SerializationLabels.GetTypeName<TKey>(), SerializationLabels.GetTypeName<TValue>(), PostLabelDelimiter, FieldDelimiter));
			Set(SerializationLabels.CountLabel, dictionaryOfSerializables.Count);
			foreach (var d in dictionaryOfSerializables)
			{
				Set(SerializationLabels.KeyLabel, d.Key);
				Set(SerializationLabels.ValueLabel, d.Value);
			}
		}

		/// <summary>
		/// Deserialize a dictionary of key-value pairs (of ISerializable objects of type TKey and type TValue) from a string buffer
		/// </summary>
		/// <typeparam name="TKey">
		/// The key type of the Dictionary
		/// </typeparam>
		/// <typeparam name="TValue">
		/// The value type of the Dictionary
		/// </typeparam>
		/// <param name="label">
		/// The Label to load the Dictionary from
		/// </param>
		/// <returns>
		/// A Dictionary of deserialized objects
		/// </returns>
		public Dictionary<TKey, TValue> GetDictionary<TKey, TValue>(string label)
		{
			// Null parameter arrays are replaced with empty ones for each item below.
			return GetDictionary<TKey, TValue>(label, null, null);
		}
		public Dictionary<TKey, TValue> GetDictionary<TKey, TValue>(string label, object[] keyParms, object[] valueParms)
		{
			TrimLabel(label);

			string dataStr = GetTypeStr();
			string keyTypeName;
			string valueTypeName;

			if (!ParseDictionaryType(dataStr, SerializationLabels.DictionaryLabel, out keyTypeName, out valueTypeName))
			{
				string msg = Debug.Error("Unable to parse type of Dictionary from buffer string '{0}'!", dataStr);
				throw new InvalidOperationException(msg);
			}

			if (keyTypeName != SerializationLabels.GetTypeName<TKey>())
			{
				string msg = Debug.Error("Dictionary key type specified in buffer '{0}' does not match requested type '{1}'!", keyTypeName, typeof(TKey).Name);
				throw new InvalidOperationException(msg);
			}

			if (valueTypeName != SerializationLabels.GetTypeName<TValue>())
			{
				string msg = Debug.Error("Dictionary value type specified in buffer '{0}' does not match requested type '{1}'!", valueTypeName, typeof(TValue).Name);
				throw new InvalidOperationException(msg);
			}

			var listOfSerializables = new Dictionary<TKey, TValue>();
			var count = Get<int>(SerializationLabels.CountLabel);
			for (int i = 0; i < count; ++i)
			{
				// An empty array instead of null, because the ISerializable path copies the
				// arguments into a List, which rejects null.
				var key = Get<TKey>(SerializationLabels.KeyLabel, keyParms ?? new object[] { });
				var value = Get<TValue>(SerializationLabels.ValueLabel, valueParms ?? new object[] { });
				// Add throws ArgumentException if the text repeats a key.
				listOfSerializables.Add(key, value);
			}

			return listOfSerializables;
		}

		/// <summary>
		/// Serialize a Dictionary[TKey => TValue]
		/// </summary>
		/// <param name="label">
		/// The Label to store the dictionary under
		/// </param>
		/// <param name="dictionaryOfSerializables">
		/// The Dictionary to serialize
		/// </param>
		public void SetOrderedDictionary<TKey, TValue>(string label, Collections.Generic.OrderedDictionary<TKey, TValue> dictionaryOfSerializables) where TKey : ISerializable where TValue : ISerializable
		{
			// Uses the ordered-dictionary label, so this text cannot be read back with
			// GetDictionary, nor a plain dictionary with GetOrderedDictionary.
			text.Append(string.Format("{0}{1}{2}<{3},{4}>{5}{6}", label, PreLabelDelimiter, SerializationLabels.OrderedDictionaryLabel, SerializationLabels.GetTypeName<TKey>(), SerializationLabels.GetTypeName<TValue>(), PostLabelDelimiter, FieldDelimiter));
			Set(SerializationLabels.CountLabel, dictionaryOfSerializables.Count);
			foreach (var d in dictionaryOfSerializables)
			{
				Set(SerializationLabels.KeyLabel, d.Key);
				Set(SerializationLabels.ValueLabel, d.Value);
			}
		}

		/// <summary>
		/// Deserialize a dictionary of key-value pairs (of ISerializable objects of type TKey and type TValue) from a string buffer
		/// </summary>
		/// <typeparam name="TKey">
		/// The key type of the Dictionary
		/// </typeparam>
		/// <typeparam name="TValue">
		/// The value type of the Dictionary
		/// </typeparam>
		/// <param name="label">
		/// The Label to load the Dictionary from
		/// </param>
		/// <returns>
		/// A Dictionary of deserialized objects
		/// </returns>
		public Collections.Generic.OrderedDictionary<TKey, TValue> GetOrderedDictionary<TKey, TValue>(string label)
		{
			return GetOrderedDictionary<TKey, TValue>(label, null, null);
		}
		public Collections.Generic.OrderedDictionary<TKey, TValue> GetOrderedDictionary<TKey, TValue>(string label, object[] keyParms, object[] valueParms)
		{
			TrimLabel(label);

			string dataStr = GetTypeStr();
			string keyTypeName;
			string valueTypeName;

			if (!ParseDictionaryType(dataStr, SerializationLabels.OrderedDictionaryLabel, out keyTypeName, out valueTypeName))
			{
				string msg = Debug.Error("Unable to parse type of Dictionary from buffer string '{0}'!", dataStr);
				throw new InvalidOperationException(msg);
			}

			if (keyTypeName != SerializationLabels.GetTypeName<TKey>())
			{
				string msg = Debug.Error("Dictionary key type specified in buffer '{0}' does not match expected '{1}' for type {2}!",
										 keyTypeName,
										 SerializationLabels.GetTypeName<TKey>(),
										 typeof(TKey).Name);
				throw new InvalidOperationException(msg);
			}

			if (valueTypeName != SerializationLabels.GetTypeName<TValue>())
			{
				string msg = Debug.Error("Dictionary value type specified in buffer '{0}' does not match expected '{1}' for type {2}!",
										 valueTypeName,
										 SerializationLabels.GetTypeName<TValue>(),
										 typeof(TValue).Name);
				throw new InvalidOperationException(msg);
			}

			var listOfSerializables = new Collections.Generic.OrderedDictionary<TKey, TValue>();
			var count = Get<int>(SerializationLabels.CountLabel);
			for (int i = 0; i < count; ++i)
			{
				var key = Get<TKey>(SerializationLabels.KeyLabel, keyParms ?? new object[] { });
				var value = Get<TValue>(SerializationLabels.ValueLabel, valueParms ?? new object[] { });
				// Pairs are added in the order they appear in the text.
				listOfSerializables.Add(key, value);
			}

			return listOfSerializables;
		}

		#endregion // List and Dictionary Methods

		#region Common Interfaces

		public override string ToString()
		{
			return Text;
		}

		#endregion // Common Interfaces

		#region Private Helper Methods

		/// <summary>
		/// Expects targetTypeStr&lt;Name&gt;; e.g. "X&lt;Y&gt;" with target "X" yields "Y". The
		/// name ends at the first '&gt;'.
		/// </summary>
		private static bool ParseListType(string dataStr, string targetTypeStr, out string listTypeName)
		{
			int firstBracket = dataStr.IndexOf('<');
			int secondBracket = dataStr.IndexOf('>', firstBracket);

			if ((firstBracket >= 0) && (secondBracket >= 0) && (dataStr.Substring(0, firstBracket) == targetTypeStr))
			{
				listTypeName = dataStr.Substring(firstBracket + 1, secondBracket - firstBracket - 1);
				return true;
			}
			else
			{
				listTypeName = string.Empty;
				return false;
			}
		}

		/// <summary>
		/// Expects targetTypeStr&lt;Key,Value&gt;, split at the first comma, so a key type name
		/// cannot contain one.
		/// </summary>
		private static bool ParseDictionaryType(string dataStr, string targetTypeStr, out string keyTypeName, out string valueTypeName)
		{
			int firstBracket = dataStr.IndexOf('<');
			int secondBracket = dataStr.IndexOf(',', firstBracket);
			int thirdBracket = dataStr.IndexOf('>', secondBracket);

			if ((firstBracket >= 0) && (secondBracket >= 0) && (thirdBracket >= 0) && (dataStr.Substring(0, firstBracket) == targetTypeStr))
			{
				keyTypeName = dataStr.Substring(firstBracket + 1, secondBracket - firstBracket - 1);
				valueTypeName = dataStr.Substring(secondBracket + 1, thirdBracket - secondBracket - 1);
				return true;
			}
			else
			{
				keyTypeName = string.Empty;
				valueTypeName = string.Empty;
				return false;
			}
		}

		#region Interior Helper Methods

		/// <summary>
		/// Deserialize an ISerializable object with a type string of type: T contained in string buffer
		/// </summary>
		/// <typeparam name="T">
		/// The type of object expected; exception thrown if T does not read the specified type
		/// </typeparam>
		/// <param name="actualType">
		/// The actual type as specified in the Serialized string (to be created via activation/reflection API)
		/// </param>
		/// <param name="dataDelimiters">
		/// The characters marking the end of data (and thus this type in the serialized string)
		/// </param>
		/// <returns>
		/// The deserialized object
		/// </returns>
		private T Get<T>(Type actualType, char[] dataDelimiters, params object[] parms)
		{
			// ISerializable types are built by a constructor that reads its own fields from this
			// buffer; all other types are parsed from the field's data text.
			if (typeof(ISerializable).IsAssignableFrom(actualType))
			{
				var serializeParms = new List<object>(parms);
				serializeParms.Insert(0, this);
				var c = GetDeserializationConstructor(actualType, parms);
				T result = default(T);
				try
				{
					// A constructor exception is logged and then rethrown to the caller.
					result = (T)c.Invoke(serializeParms.ToArray());
				}
				catch (Exception e)
				{
					Debug.Error(string.Format("Failed to invoke constructor for type {0}:\n\t{1}", typeof(T).FullName, e.Message));
					throw;
				}

				// Objects with dependencies are handed to the workshop for later resolution, so a
				// workshop is required to read them.
				var dependency = result as IHasDependency;
				if (dependency != null)
				{
					if (resolveWorkshop == null)
					{
						throw new NullReferenceException(string.Format("Unable to resolve dependencies for serialized object of type {0}: no {1} provided to {2}!",
																	   typeof(T).FullName,
																	   typeof(IResolveWorkshop).Name,
																	   GetType().Name));
					}

					resolveWorkshop.RequiresResolution(dependency);
				}

				return result;
			}
			else
			{
				// Plain types take no extra constructor arguments.
				if ((parms != null) && (parms.Length > 0))
				{
					string msg = Debug.Error("Unable to assign parameters to a base, non-Serializable type ({0})!", actualType.FullName);
					throw new ArgumentException(msg, "parms");
				}

				string dataStr = GetDataStr(dataDelimiters);

				// Handled separately because Convert.ChangeType parses booleans as "True"/"False",
				// not the 'T'/'F' that Set writes.
				if (typeof(T) == typeof(bool))
				{
					switch (dataStr)
					{
						case "T":
							return (T)(object)true;
						case "F":
							return (T)(object)false;
						default:
							throw new InvalidOperationException(string.Format("Invalid bool string in buffer '{0}'!", dataStr));
					}
				}

				// Parsed with the current culture; text that does not convert throws
				// FormatException or InvalidCastException.
				return (T)Convert.ChangeType(dataStr, typeof(T));
			}
		}

		/// <summary>
		/// Check that the next field is as expected (throw an exception if not)
		/// </summary>
		/// <param name="label">
		/// The expected Label of the next object to deserialize from the buffer
		/// </param>
		private void TrimLabel(string label)
		{
			// Reads up to '(' and leaves the cursor on it for GetTypeStr; the label must match
			// exactly.
			string actualLabel = text.GetString("Label", PreLabelDelimiter, trimWhitespace: true);

			if (actualLabel != label)
			{
				string msg = Debug.Error("Current label '{0}' does not match expected label '{1}'!", actualLabel, label);
				throw new ArgumentException(msg, "label");
			}
		}

		/// <summary>
		/// Get the classname/typename specifier for the next serialized field
		/// </summary>
		/// <returns>The type name</returns>
		private string GetTypeStr(bool stayOnLine = false)
		{
			// By default the cursor moves past the closing ')' and any whitespace after it.
			return text.GetString("Type", PreLabelDelimiter, PostLabelDelimiter, FieldDelimiter, stayOnLine);
		}

		/// <summary>
		/// Get the data string for the next serialized field
		/// </summary>
		/// <returns>The field data</returns>
		private string GetDataStr(char[] dataDelimiters)
		{
			return text.GetString("Data", dataDelimiters);
		}

		#endregion // Interior Helper Methods

		#endregion // Private Helper Methods
	}
}
