/*
 * Forces static initialization of marked types when this component wakes. It walks every type of
 * every loaded assembly, and for each type carrying InitializeOnLoadAttribute it reads the static
 * field that the attribute names. Reading that field makes the runtime run the type's static
 * initializers first. Types whose read succeeds are recorded in InitializedTypes. A failing type
 * or a partly loadable assembly is logged, and the scan goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace HardCore.Unity
{
    public class InitializeOnLoadAttribute : System.Attribute
    {
        private string staticFieldName;

        /// <summary>
        /// The name is looked up among the marked type's static fields, public or not. A name that
        /// matches no field makes the lookup return null, so the later read throws and the type is
        /// logged as failed.
        /// </summary>
        public InitializeOnLoadAttribute(string staticFieldName)
        {
            this.staticFieldName = staticFieldName;
        }

        public string StaticFieldName { get { return staticFieldName; } }
    }
}

[AddComponentMenu("HardCore/Misc/Static Initializer")]
public class HardCoreStaticInitializer : MonoBehaviour
{
    public IEnumerable<Type> InitializedTypes { get { return initializedTypes; } }

    private void Awake()
    {
        foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            Type[] allTypes;
            try
            {
                allTypes = assembly.GetTypes();
            }
            catch (System.Reflection.ReflectionTypeLoadException ex)
            {
                HardCore.Debug.Error($"Failed to load some types from assembly '{assembly.FullName}':\n{ex}");
                // Types that could not load show up as null entries in ex.Types, so they are
                // dropped to keep the rest of the assembly scannable.
                allTypes = ex.Types.Where(t => t != null).ToArray();
            }
            IEnumerable<Type> types = allTypes.
                    Where(t => System.Attribute.IsDefined(t, typeof(HardCore.Unity.InitializeOnLoadAttribute)));
            foreach (var type in types)
            {
                try
                {
                    var attributes = type.GetCustomAttributes(typeof(HardCore.Unity.InitializeOnLoadAttribute),true);
                    if (attributes.Length > 0)
                    {
                        var field = type.GetField((attributes[0] as HardCore.Unity.InitializeOnLoadAttribute).StaticFieldName,
                            System.Reflection.BindingFlags.Static |
                            System.Reflection.BindingFlags.Public |
                            System.Reflection.BindingFlags.NonPublic);
                        // The value is discarded; the read is only there to trigger the type's
                        // static initialization.
                        field.GetValue(null);
                        // Only types whose field read did not throw reach this line.
                        initializedTypes.Add(type);
                    }
                }
                catch (Exception e)
                {
                    HardCore.Debug.Error($"Failed to initialize HardCore.Unity.InitializeOnLoad type '{type.FullName}':\n{e}");
                }
            }
        }
    }

    private readonly List<Type> initializedTypes = new List<Type>();
}
