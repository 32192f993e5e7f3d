/*
 * Wraps a pooled copy so it can be started and stopped as a unit. The static constructor maps
 * component types to Supervisor subclasses by scanning loaded assemblies. Awake builds a
 * supervisor for each matching component on this object and its children, then hides the object.
 * Spawn reactivates it at the client's position and restarts every supervisor, and Halt stops them
 * and hides it again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HardCore.Unity;
using HardCore.Unity.Spawning;
using UnityEngine;
using Debug = HardCore.Debug;

#pragma warning disable 0660, 0661

[AddComponentMenu("HardCore/Spawning/Spawnable")]
public class HardCoreSpawnable : MonoBehaviour
{
    /// <summary>
    /// Keyed by the exact component type; Awake looks up GetType(), so a subclass of a listed
    /// component type gets no supervisor.
    /// </summary>
    private static readonly Dictionary<Type, Type> sSupervisors = new Dictionary<Type, Type>();

    public IEnumerable<Supervisor> Supervisors { get { return supervisors; } }

    /// <summary>
    /// Each supervisor is halted before Begin so that one already running starts over. Only
    /// position is copied, and a null client keeps the current position.
    /// </summary>
    public void Spawn(Transform client)
    {
        gameObject.SetActive(true);
        if(client != null)
        {
            transform.position = client.position;
        }
        foreach (var supervisor in supervisors)
        {
            supervisor.Halt();
            supervisor.Begin();
        }
    }

    public void Halt()
    {
        foreach(var supervisor in supervisors)
        {
            supervisor.Halt();
        }
        gameObject.SetActive(false);
    }

    private void Awake()
    {
        var start = Time.realtimeSinceStartup;

        // This overload skips components on inactive children, so those get no supervisor.
        foreach (var component in GetComponentsInChildren<Component>())
        {
            Type supervisorType;
            if (!sSupervisors.TryGetValue(component.GetType(), out supervisorType))
            {
                continue;
            }
            // The supervisor needs a public constructor whose single parameter is exactly the
            // component's runtime type.
            var constructor = supervisorType.GetConstructor(new Type[] { component.GetType() });
            Debug.Assert(constructor != null,
                ()=>$"Failed to find constructor taking component type '{component.GetType()}' for supervisor type '{supervisorType}'!");
            if (constructor == null)
            {
                continue;
            }
            var instance = constructor.Invoke(new object[] { component }) as Supervisor;
            Debug.Assert(instance != null, 
                () => $"Failed to create supervisor for component '{component.name} ({component.GetType().FullName})'!");
            if(instance == null)
            {
                continue;
            }
            supervisors.Add(instance);
        }
        // Keeps the copy hidden until Spawn activates it.
        gameObject.SetActive(false);
        Debug.Log(Channel.Spawning, $"HardCoreSpawnable ({name}): Time={Time.realtimeSinceStartup - start}");
    }

    /// <summary>
    /// Runs once, before the class is first used, so the map is ready before any Awake.
    /// </summary>
    static HardCoreSpawnable()
    {
        var start = Time.realtimeSinceStartup;
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            FindSupervisors(assembly);
        }
        Debug.Log(Channel.Spawning, $"static HardCoreSpawnable(): Time={Time.realtimeSinceStartup - start}");
    }

    private static void FindSupervisors(System.Reflection.Assembly assembly)
    {
        // Every concrete Supervisor subclass needs a SlaveAttribute; if two name the same
        // component type, the last one scanned wins. Types that fail to load are skipped.
        Type[] types;
        try
        {
            types = assembly.GetTypes();
        }
        catch (System.Reflection.ReflectionTypeLoadException ex)
        {
            types = ex.Types.Where(t => t != null).ToArray();
        }
        foreach (var supervisorType in types.Where(t => typeof(Supervisor).IsAssignableFrom(t) && !t.IsAbstract))
        {
            var attributes = supervisorType.GetCustomAttributes(typeof(SlaveAttribute), false);
            Debug.Assert(attributes.Length > 0,
                () => $"No {typeof(SlaveAttribute).Name} found for supervisor type '{supervisorType}'!");
            if (attributes.Length>0)
            {
                sSupervisors[(attributes[0] as SlaveAttribute).Type] = supervisorType;
            }
        }
    }

    private readonly List<Supervisor> supervisors = new List<Supervisor>();
}
