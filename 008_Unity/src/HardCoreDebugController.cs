/*
 * Connects the HardCore debug library to Unity and exposes its log level and user channels as
 * component settings. When the class is first used, a static constructor routes library output to
 * Unity's console, prefixes messages with the frame number, and scans all loaded assemblies for
 * channel enums and user channel types. Each instance applies its saved level in Awake. Its saved
 * user channels are turned on in OnEnable and off in OnDisable. Channels added or removed at
 * runtime are updated in the library at once.
 */
using static HardCore.Unity.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using HardCore;

[AddComponentMenu("HardCore/Debug/Controller")]
public class HardCoreDebugController : MonoBehaviour
{
	[Serializable]
	public class NullableLevelSavedAsString : NullableEnumSavedAsString<HardCore.Debug.Level> {}

	public KeyCode PauseKey = KeyCode.Pause;

	public NullableLevelSavedAsString Level
	{
		get { return level; }
		set
		{
			// Compares the inner values, so assigning a wrapper with the same level does nothing;
			// outside play mode the value is only stored and takes effect at Awake.
			if(value.Value != level.Value)
			{
				level.Value = value.Value;
				if(Application.isPlaying)
				{
					SetDebugLevel();
				}
			}
		}
	}

	public IEnumerable<Type> ChannelEnums { get { return sChannelEnums; } }
	public IEnumerable<String> UserChannels { get { return userChannels; } }

	public void AddUserChannel(object value)
	{
		// Channels are tracked by their string form, so two values with the same ToString count as
		// duplicates.
		if(userChannels.Contains(value.ToString()))
		{
			throw new InvalidOperationException(value + " is already an active user channel!");
		}

		userChannels.Add(value.ToString());
		HardCore.Debug.ActivateFilter(value);
	}
	
	public void RemoveUserChannel(object value)
	{
		if(!userChannels.Contains(value.ToString()))
		{
			throw new InvalidOperationException(value + " is not an active user channel!");
		}

		userChannels.Remove(value.ToString());
		HardCore.Debug.DeactivateFilter(value);
	}

	// -------------------------------------------------- STATIC --------------------------------------------------
	
	private static List<Type> sChannelEnums = new List<Type>();
	private static Thread sUnityThread;
	private static string sFrameCountStr;

	static HardCoreDebugController()
	{
		HardCore.Debug.AddLogStream(UnityEngine.Debug.Log);
		HardCore.Debug.AddWarningStream(UnityEngine.Debug.LogWarning);
		HardCore.Debug.AddErrorStream(UnityEngine.Debug.LogError);

		HardCore.Debug.SetLogPrefixDelegate(AddFrameCount);

		// Failures are logged per type rather than thrown, so one bad enum or missing Activate
		// method does not stop the scan of the remaining types and assemblies.
		foreach(Assembly scriptAssembly in AppDomain.CurrentDomain.GetAssemblies())
		{
			IEnumerable<Type> enumTypes = GetLoadableTypes(scriptAssembly).Where(t => t.IsEnum
											                       && Attribute.IsDefined(t,
												                     typeof(ChannelsAttribute)));
			foreach(Type t in enumTypes)
			{
				try
				{
					sChannelEnums.Add(t);
					HardCore.Debug.AddChannelEnum(scriptAssembly, t.FullName);
				}
				catch(Exception ex)
				{
					HardCore.Debug.Error("Unabled to add channel enum '" + t + "': " + ex.Message);
				}
			}


			IEnumerable<Type> userChannelTypes = GetLoadableTypes(scriptAssembly).Where(t => Attribute.IsDefined(t, typeof(UserChannelsAttribute)));
			foreach(Type t in userChannelTypes)
			{
				// Only a public static Activate is found; an instance method or non-public one is
				// reported as missing.
				MethodInfo activateMethod = t.GetMethod("Activate",
				                                        BindingFlags.Static
				                                        | BindingFlags.Public);
				if(activateMethod != null)
				{
					try
					{
						activateMethod.Invoke(null, null);
					}
					catch(Exception ex)
					{
						HardCore.Debug.Error("Failure calling Activate method on user channel definition type '" + t + "': " + ex.Message);
					}
				}
				else
				{
					HardCore.Debug.Error(string.Format("Type '{0}' specified with HardCore.UserChannelsAttribute does not have a static Activate method!"
					                                                   , t.FullName));
				}
			}
		}
	}

	private static IEnumerable<Type> GetLoadableTypes(Assembly assembly)
	{
		try
		{
			return assembly.GetTypes();
		}
		catch(ReflectionTypeLoadException ex)
		{
			// On a partial load, the types that did load are kept and the null entries for failed
			// ones are dropped, so one broken type does not hide a whole assembly.
			return ex.Types.Where(t => t != null);
		}
	}

	private static string AddFrameCount()
	{
		// Time.frameCount is only read on the thread recorded in Awake, and other threads get the
		// last cached value; until Awake runs, sUnityThread is null, so this returns null.
		if(Thread.CurrentThread == sUnityThread)
		{
			sFrameCountStr = Time.frameCount.ToString();
		}
		return sFrameCountStr;
	}
	
	// -------------------------------------------------- NON-STATIC --------------------------------------------------
	
	[SerializeField, HideInInspector]
	private NullableLevelSavedAsString level = new NullableLevelSavedAsString();
	
	[SerializeField, HideInInspector]
	private List<String> userChannels = new List<string>();

	private void Awake()
	{
		// Records the thread that AddFrameCount treats as Unity's, so it must run before
		// frame-numbered prefixes can appear.
		sUnityThread = Thread.CurrentThread;
		SetDebugLevel();
	}
	
	private void OnEnable()
	{
		ActivateUserChannels();
	}
	
	private void OnDisable()
	{
		DeactivateUserChannels();
	}

	private void Update()
	{
		// GetKey is true on every frame the key is held, so the editor is asked to pause
		// repeatedly while it is down.
		if(Input.GetKey(PauseKey))
		{
			UnityEngine.Debug.Break();
		}
	}

	private void SetDebugLevel()
	{
		// A null level leaves the library's current level unchanged.
		if(level.Value != null)
		{
			HardCore.Debug.SetLevel(level.Value.Value);
		}
	}

	private void ActivateUserChannels()
	{
		// Iterates the serialized list, so channels saved with the component are reactivated each
		// time it is enabled.
		foreach(string channel in userChannels)
		{
			HardCore.Debug.ActivateFilter(channel);
		}
	}

	private void DeactivateUserChannels()
	{
		foreach(string channel in userChannels)
		{
			HardCore.Debug.DeactivateFilter(channel);
		}
	}
}
