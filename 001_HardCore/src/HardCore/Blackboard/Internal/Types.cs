using System;
using System.Collections.Generic;
using System.Reflection;

namespace HardCore.Blackboard.Internal
{
  /// <summary>
  /// Returns a LINQable enumeration of types that implement a specific type.
  /// This is a REALLY expensive operation!
  /// Use sparingly
  /// </summary>
  public static class Types
  {
    /// <summary>
    /// Flags are separate bits so they can be combined, e.g. IncludeAbstract | IncludeInterfaces ==
    /// 3.
    /// </summary>
    public enum Options
    {
      None = 0,
      IncludeAbstract = (1 << 0),
      IncludeInterfaces = (1 << 1)
    }

    /// <summary>
    /// Only types in the executing assembly are scanned, so implementers in other assemblies are
    /// never returned. Concrete types are always included; abstract types and interfaces only when
    /// their flag is set.
    /// </summary>
    public static IEnumerable<Type> DerivedFrom<T>(Options options = Options.None)
    {
      foreach (Type type in 
        Assembly.GetExecutingAssembly().GetTypes())
      if (typeof(T).IsAssignableFrom(type) &&
        (((options & Options.IncludeAbstract) == Options.IncludeAbstract) || !type.IsAbstract) &&
        (((options & Options.IncludeInterfaces) == Options.IncludeInterfaces) || !type.IsInterface))
        yield return type;
    }
  }
}
