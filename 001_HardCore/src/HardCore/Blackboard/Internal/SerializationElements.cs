/*
 * Keeps a private list copied from the given serializables and answers lookups by scanning it in
 * order, returning the first element that casts to the requested type, or null if none does; the
 * Spuid overload also requires a matching Spuid.
 */
using System;
using System.Collections.Generic;

namespace HardCore.Blackboard.Internal
{
  internal class SerializationElements
  {
    private readonly List<ISerializable> elements;

    internal SerializationElements(IEnumerable<ISerializable> baseSerializables)
    {
      elements = new List<ISerializable>(baseSerializables);
    }

    internal T Get<T>() where T : class, ISerializable
    {
      foreach (ISerializable serializable in elements)
      {
        T component = serializable as T;
        
        if (component != null)
          return component;
      }

      return null;
    }

    internal T Get<T>(Spuid spuid) where T : class, ISerializable, ISpuid
    {
      foreach (ISerializable one in elements)
      {
        T lookingFor = one as T;

        // An element of the right type with another Spuid is skipped, so the scan goes on to later
        // elements.
        if (lookingFor != null && lookingFor.Spuid == spuid)
          return lookingFor;
      }

      return null;
    }

    public override string ToString()
    {
      return String.Join(",", elements.ConvertAll(serializable => serializable.ToString()).ToArray());
    }
  }
}
