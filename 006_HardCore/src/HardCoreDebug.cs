using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Reflection;

namespace HardCore {
  public class ChannelsAttribute : System.Attribute {
  }

  public class UserChannelsAttribute : System.Attribute {
  }


  public static class Debug {
      
    // Enumeration for controlling the level (verbosity) of logging
    public enum Level {
      /// <summary>
      /// Ordered by value: a message goes out when its level is at or below the current level.
      /// </summary>
      Always,
      Low,
      High,
      Verbose,
      Error = Always,
      /// <summary>
      /// Default shares the value of Low, so it is the same threshold.
      /// </summary>
      Default = Low
    }
    
  
    // Return all channels
    public static IEnumerable<string> Channels {
      get {
        // Names are compared ignoring case, as set on the dictionary.
        return sChannels.Keys;
      }
    }
  
    // Return all active channels
    public static IEnumerable<string> Filters {
      get {
        return sChannels.Where(kvp => kvp.Value).Select(kvp => kvp.Key);
      }
    }
  

    // Suck in channels from object, delimited by '|' if a string
    public static void AddChannels(object filter) {
      AddChannels(getFilterStr(filter).Split(new char[] { FilterSeparator }));
    }
  
    // Suck in a list of channels
    public static void AddChannels(IEnumerable<object> channels) {
      foreach(var ch in channels) {
        string str = ch.ToString();
        // Existing channels keep their on/off state; new ones start off.
        if(!sChannels.ContainsKey(str)) {
          sChannels[str] = false;
        }
      }
    }

    // Suck in a list of debug channels from enumeration in another assembly
    // typeName includes namespace, etc, for enumerator
    //
    // Use: AddChannelEnum(Assembly.LoadFile("YourGame.exe"), "YourGame.Channels");
    public static void AddChannelEnum(System.Reflection.Assembly assembly, string typeName) {
      Type type = assembly.GetType(typeName);
      if(type == null) {
        throw new ArgumentException("Type " + typeName + " not found in assembly " + assembly.FullName + "!");
      }
      if(!type.IsEnum) {
        throw new ArgumentException("Type " + type.Name + " is not an Enum!");
      }
      TypeAttributes attrs = type.Attributes;
      // Only enums marked [Flags] are accepted, so that a combined value prints as a comma list
      // getFilterStr can split.
      object[] attributes = type.GetCustomAttributes(typeof(System.FlagsAttribute), false);
      if(attributes.Length < 1) {
        throw new ArgumentException("Enumerated type " + type.Name + " does not have System.FlagsAttribute set!");
      }
      // Every named value becomes a channel, including any zero or combined members the enum
      // declares.
      AddChannels(System.Enum.GetValues(type).OfType<object>());
    }
  
  
    // Remove channels from filter
    public static void RemoveChannels(object filter) {
      RemoveChannels(getFilterStr(filter).Split(new char[] { FilterSeparator }));
    }
  
    // Remove a list of channels
    public static void RemoveChannels(IEnumerable<object> channels) {
      foreach(var ch in channels) {
        string str = ch.ToString();
        // Removing a channel that is not present does nothing.
        sChannels.Remove(str);
      }
    }
    
  
    // Get the current threshold for filtering a debug message (vs discard), according to verbosity level
    public static Level GetLevel() {
      return sLogLevel;
    }
  
    // Set the current log level for logging
    public static void SetLevel(Level level) {
      sLogLevel = level;
    }
  
  
    // Activate the channels in the filter
    public static void ActivateFilter(object filter) {
      // Each name is checked against registered channels; "All" only matches when no channel of
      // that name is registered.
      string[] channels = getFilterStr(filter).Split(new char[] { FilterSeparator });
      foreach(string ch in channels) {
        // If Active is true, logging is enabled on this channel
        if(sChannels.ContainsKey(ch)) {
          sChannels[ch] = true;
        }
        else if(ch.Equals(AllChannels, StringComparison.OrdinalIgnoreCase)) {
          // Keys are copied first because assigning into the dictionary while enumerating its Keys
          // would throw.
          List<string> keys = new List<string>();
          foreach(var key in sChannels.Keys) keys.Add(key);
          foreach(string key in keys) {
            sChannels[key] = true;
          }
        } else {
          // An unregistered name only warns; channels must be added with AddChannels before they
          // can be activated.
          Warning(string.Format("Invalid channel '{0}' in filter '{1}'!\nValid channels: {2}", ch, filter, string.Join(",", sChannels.Select(kvp => kvp.Key).ToArray())));
        }
      }
    }
  
    // Deactivate the channels in the filter, but don't remove channel from list of channels
    public static void DeactivateFilter(object filter) {
      string[] channels = getFilterStr(filter).Split(new char[] { FilterSeparator });
      foreach(string ch in channels) {
        // If Active is false, logging is disabled on this channel
        if(sChannels.ContainsKey(ch)) {
          sChannels[ch] = false;
        }
        else if(ch.Equals(AllChannels, StringComparison.OrdinalIgnoreCase)) {
          List<string> keys = new List<string>(sChannels.Keys);
          foreach(string key in keys) {
            sChannels[key] = false;
          }
        } else {
          Warning("Invalid channel '" + ch + "' in filter '" + filter + "'");
        }
      }
    }
  
  
  
    // Add a log output stream, unless it is already added.
    public static void AddLogStream(OutputStream logStream) {
      // The default no-op delegate is always in the invocation list, so it is never null; an equal
      // delegate already present is not added twice.
      if(Array.Find(sLogStream.GetInvocationList(), del => del.Equals(logStream)) == null)
        sLogStream += logStream;
    }
  
    // Explicitly remove an output stream. Not generally needed.
    public static void RemoveLogStream(OutputStream logStream) {
      sLogStream -= logStream;
    }
  
  
    // Add a warning output stream, unless it is already added.
    public static void AddWarningStream(OutputStream warningStream) {
      if(Array.Find(sWarningStream.GetInvocationList(), del => del.Equals(warningStream)) == null)
        sWarningStream += warningStream;
    }
  
    // Explicitly remove an output stream. Not generally needed.
    public static void RemoveWarningStream(OutputStream warningStream) {
      sWarningStream -= warningStream;
    }
  
    // Add an error (assertion) output stream, unless it is already added.
    public static void AddErrorStream(OutputStream errorStream) {
      if(Array.Find(sErrorStream.GetInvocationList(), del => del.Equals(errorStream)) == null)
        sErrorStream += errorStream;
    }
  
    // Explicitly remove an output stream. Not generally needed.
    public static void RemoveErrorStream(OutputStream errorStream) {
      sErrorStream -= errorStream;
    }
  
  
  
    // Standard log output includes no prefix. This method allows you to change the prefix.
    public delegate string LogPrefix();
    
    /// <summary>
    /// A null prefix makes every later Log, Warning and Error throw when the prefix is called.
    /// </summary>
    public static void SetLogPrefixDelegate(LogPrefix logPrefix) {
      sLogPrefix = logPrefix;
    }
  
  
  
  
    // Debug out the given string at Low verbosity
    public static void Log(object filter, string str) {
      Log(filter, () => str);
    }
  
    // Debug out the given string at Low verbosity
    public static void Log(object filter, StringDelegate str) {
      Log(filter, Level.Low, str);
    }
  
    // Debug out the given string at provided verbosity
    public static void Log(object filter, Level level, string str) {
      Log(filter, level, () => str);
    }

    // Debug out the given string at provided verbosity
    public static void Log(object filter, Level level, StringDelegate str) {
      string channels = getFilterStr(filter);
      string activeChannels = string.Empty;
      // A filter of exactly "All" (any case) always logs, skipping both the per-channel switches
      // and the level check.
      if(channels.Equals(AllChannels, StringComparison.OrdinalIgnoreCase)) {
        activeChannels = channels.ToUpper();
      } else {
        string[] channelsArr = channels.Split(new char[] { FilterSeparator });
        foreach(string ch in channelsArr) {
          if(sChannels.ContainsKey(ch)) {
            // A channel counts only when it is switched on and the message level is at or below
            // the current level; Always (0) passes at any setting, High (2) only when the level is
            // High.
            if(sChannels[ch] && (level <= sLogLevel)) {
              activeChannels += ch.ToUpper() + ChannelDelimiter;
            }
          } else {
            // An unknown channel warns and includes the message text, so the delegate is evaluated
            // here even if nothing is logged.
            Warning("Invalid channel '" + ch + "' in filter '" + filter + "'\n" + str());
          }
        }
        // Trailing '+' is trimmed so "AI|Combat" with both on prints "AI+COMBAT"; an empty result
        // means nothing is written.
        activeChannels = activeChannels.TrimEnd(ChannelDelimiter);
      }
      if(activeChannels.Length > 0) {
        // The message delegate is evaluated only here, so costly text is built only when at least
        // one channel passes.
        sLogStream(string.Format("{0} {1} :: {2}", sLogPrefix(), activeChannels, str()));
      }
    }

    public static void Warning(string str) {
      Warning(() => str);
    }

    public static void Warning(StringDelegate str) {
      // Warnings and errors ignore channels and level; they always go to their streams.
      sWarningStream(string.Format("{0} :: {1} -> {2}", sLogPrefix(), getExternalCallingMethod(), str()));
    }
  
    public static void Error(string str) {
      Error(() => str);
    }
  
    public static void Error(StringDelegate str) {
      sErrorStream(string.Format("{0} :: {1} -> {2}", sLogPrefix(), getExternalCallingMethod(), str()));
    }

    // Formats the message, sends it to the error stream and returns it (e.g. for an exception).
    public static string Error(string format, params object[] args) {
      string str = string.Format(format, args);
      Error(str);
      return str;
    }

    public static void Assert(bool value, string str) {
      Assert(value, () => str);
    }

    public static void Assert(bool value, StringDelegate str) {
      if(!value) {
        Error(str);
      }
    }
  
  
    private static string getFilterStr(object filter) {
      // Spaces are removed and commas become '|', so a flags enum printed as "A, B" becomes "A|B".
      // A null filter throws here.
      return filter.ToString().Replace(" ", null).Replace(',', FilterSeparator);
    }

    private static string getExternalCallingMethod() {
      int index = 1;
      var stacktrace = new StackTrace(true);
      var currentClass = stacktrace.GetFrame(0).GetMethod().DeclaringType;
      while(index < stacktrace.FrameCount) {
        StackFrame frame = stacktrace.GetFrame(index);
        MethodBase method = frame.GetMethod();
        // Frames are skipped while they belong to this class, so warnings name the caller outside
        // Debug rather than Warning or Assert.
        if(!method.DeclaringType.Equals(currentClass)) {
          // The line number is 0 when no debug symbols are available for that frame.
          return string.Format("{0}.{1}({2})", method.DeclaringType.Name, method.Name, frame.GetFileLineNumber());
        }
        index++;
      }
      // Returned when every frame on the stack belongs to this class.
      return "NoExternalCallingMethod";
    }

    // Delegates for writing to Streams
    public delegate void OutputStream(string str);

    // Delegate to return a string that is computed only if requested (not simply added to Debug string)
    public delegate string StringDelegate();
  
  
    // Separators used in string constructions
    private const char FilterSeparator = '|';
    /// <summary>
    /// Joins the names of the channels a message went out on; must differ from FilterSeparator.
    /// </summary>
    private const char ChannelDelimiter = '+';
  
    // Reserved keyword for activating all Debug channels
    public const string AllChannels = "All";
    
    // There is a Dictionary of channel names and whether that channel is Active or not (logging enabled)
    private static Dictionary<string, bool> sChannels = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
      
    // Generic Log by default discards output
    // Clients can make 'chained' streams
    private static OutputStream sLogStream = (str) => {};

    // Generic Warning by default discards output
    // Clients can make 'chained' streams
    private static OutputStream sWarningStream = (str) => {};
  
    // Generic Error by default discards output, and returns control to caller
    // Clients can make 'chained' streams
    // Clients can perform asserts by providing a custom ErrorLog, or calling Debugger.Break()
    private static OutputStream sErrorStream = (str) => {};
  
    // Log level initialized to Low (default), public access to view and reset
    private static Level sLogLevel = Level.Low;
  
  
    // Prefix placed before every output line
    // Default: present nothing
    private static LogPrefix sLogPrefix = () => string.Empty;
  }
}
