/*
 * Each settings subclass gets one lazily built SettingsTypeData<T> record, cached in a static
 * dictionary keyed by the subclass type. The record holds three copies: a default built with fresh
 * field values, the saved asset loaded from Resources or a new object when none is found, and the
 * working Instance cloned from the saved copy. Instance<T> and Instance(Type) reach that record
 * and return the working copy. Refresh works only in the editor and compares the working copy with
 * the saved one over the serialized fields. On a difference it passes the asset saver either null,
 * to clear the file when the working copy matches the default, or the working copy to save. It
 * then drops both cached copies so the next access reloads them.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using UnityEngine;
using static HardCore.PathName;
using HardCore.Unity;

using Object = UnityEngine.Object;

/// Stores project settings within a project asset accessible at
/// `%ASSETS_PATH%/HardCoreUnity/Resources/HardCoreProjectSettings/%ClassName%.asset`
/// when in the Editor while enabling accessing these settings at any point via
/// `HardCoreProjectSettings.Instance<T>` and within a build as
/// `Resources.Load<T>("HardCoreProjectSettings/%ClassName%")` only when
/// settings have changed from their default values.
public abstract class HardCoreProjectSettings : ScriptableObject
{
    /// The first access point to derived settings of type T.
    public static T Instance<T>() where T : HardCoreProjectSettings
    {
        // The record is built on the first call for T and reused after, so the first Instance
        // access is what triggers the Resources load.
        var data = GetTypeData<T>();
        return data == null ? default(T) : data.Instance;
    }

    /// The first access point to derived settings given type.
    /// Non-generic equivalent of `Instance<T>()`.
    public static HardCoreProjectSettings Instance(Type type)
    {
        // Checked up front because SettingsTypeData<T> constrains T to this class, so no other
        // type can be used to build a record.
        if (!typeof(HardCoreProjectSettings).IsAssignableFrom(type))
        {
            throw new ArgumentException(
                String.Format(
                    "Type '{0}' is not derived from '{1}'!",
                    type.FullName,
                    typeof(HardCoreProjectSettings).FullName));
        }

        var data = GetTypeData(type);
        return data == null ? null : data.SettingsInstance;
    }

    /// Invokes the asset saver to save settings to file only when they have changed
    /// from their default values, otherwise deleting any existing files.
    public bool Refresh(ObjectUtil.AssetSaveDelegate assetSaver)
    {
        var refreshed = false;

        // Not yet implemented for build players.
        if (Application.isEditor)
        {
            var typeData = TypeData;
            if (typeData != null)
            {
                refreshed = typeData.Refresh(assetSaver);
            }
        }

        return refreshed;
    }

    private SettingsTypeData TypeData {
        get {return GetTypeData(GetType());}
    }

    /// Non-generic version of below as the base class needs it.
    private static SettingsTypeData GetTypeData(Type type)
    {
        // Shares the dictionary with the generic overload, so a record built through either path
        // is found by the other for the same type.
        if (sSettingsTypeData.ContainsKey(type))
        {
            return sSettingsTypeData[type];
        }
        else
        {
            // Builds the record type by reflection; for example, HardCoreSpawnProjectSettings
            // yields SettingsTypeData<HardCoreSpawnProjectSettings>, the same record type the
            // generic overload would create.
            var typeDataType = typeof(SettingsTypeData<>).MakeGenericType(type);
            var typeData = Activator.CreateInstance(typeDataType) as SettingsTypeData;
            sSettingsTypeData[type] = typeData;

            sSettingsTypeData.TryGetValue(type, out typeData);
            return typeData;
        }
    }

    /// By having a base class for SettingsTypeData containing a dictionary
    /// keyed by Type this structure for each deriving type can be kept,
    /// avoiding the requirement that the actual Settings classes themselves
    /// provide a means for locating an organising structure, whilst allowing
    /// access baesd on knowing the Type, and not a collection of that Type.
    private static SettingsTypeData<T> GetTypeData<T>() where T : HardCoreProjectSettings
    {
        if (sSettingsTypeData.ContainsKey(typeof(T)))
        {
            return sSettingsTypeData[typeof(T)] as SettingsTypeData<T>;
        }
        else
        {
            var typeData = new SettingsTypeData<T>();
            sSettingsTypeData[typeof(T)] = typeData;

            return typeData;
        }
    }

    /// <summary>
    /// Resources path without an extension, as Resources.Load takes it; for the spawn settings it
    /// is HardCoreProjectSettings/HardCoreSpawnProjectSettings.
    /// </summary>
    private static string SettingsFilename<T>() where T : HardCoreProjectSettings
    {
        return String.Format("HardCoreProjectSettings/{0}", typeof(T).Name);
    }

    /// <summary>
    /// Puts the Resources path under a Resources folder and adds .asset, giving
    /// HardCoreUnity/Resources/HardCoreProjectSettings/HardCoreSpawnProjectSettings.asset for the
    /// spawn settings.
    /// </summary>
    private static string SettingsFilepath<T>() where T : HardCoreProjectSettings
    {
        return String.Format("HardCoreUnity/Resources/{0}.asset", SettingsFilename<T>());
    }

    private abstract class SettingsTypeData
    {
        public abstract HardCoreProjectSettings SettingsInstance {get;}
        public abstract bool Refresh(ObjectUtil.AssetSaveDelegate assetSaver);
    }

    private class SettingsTypeData<T> : SettingsTypeData where T : HardCoreProjectSettings
    {
        public SettingsTypeData()
        {
            // A freshly created object carrying only the values the type's field initializers
            // give, used later as the baseline that decides whether Refresh saves or clears.
            defaultValue = CreateInstance<T>();

            // Lists every serialized field found for T; the text is plural only for more than one,
            // so zero fields still reads field.
            HardCore.Debug.Log(Channel.Info, () =>
                String.Format(
                    "{0} has {1} serialized {2}:\n{3}",
                    typeof(T),
                    SerializedFields.Length,
                    SerializedFields.Length > 1 ? "fields" : "field",
                    String.Join("\n", Array.ConvertAll<FieldInfo, string>(SerializedFields,
                        (field) => "\t" + field.ToString()))));
        }

        public T Default
        {
            get {return defaultValue;}
        }

        public T Saved
        {
            get {
                // Loaded once and cached; a missing asset, as when settings were cleared for
                // matching the default, falls back to a newly created object.
                if (saved == null)
                {
                    var filename = SettingsFilename<T>();
                    if (!String.IsNullOrEmpty(filename))
                    {
                        saved = Resources.Load(filename, typeof(T)) as T;
                        HardCore.Debug.Log(Channel.Info, () =>
                            String.Format(
                                "Attempt to load {0} data in file '{1}': {2}.",
                                typeof(T),
                                filename,
                                saved != null ? "Found" : "Not found"));
                    }

                    if (saved == null)
                    {
                        saved = CreateInstance<T>();
                        HardCore.Debug.Log(Channel.Info, () =>
                            String.Format("Creating new {0} Saved!", typeof(T)));
                    }
                }

                return saved;
            }
        }

        public T Instance
        {
            get {
                if (instance == null)
                {
                    if (Saved != null)
                    {
                        HardCore.Debug.Log(Channel.Info, () =>
                            String.Format("Using Saved {0} as Instance.", typeof(T).FullName));
                        // Works on a clone, so edits to Instance stay apart from Saved until
                        // Refresh compares the two.
                        instance = Instantiate<T>(Saved);
                    }
                    else
                    {
                        instance = CreateInstance<T>();
                    }
                }

                return instance;
            }
        }

        public override HardCoreProjectSettings SettingsInstance {
            get {return Instance;}
        }

        /// <summary>
        /// Example: if Instance differs from Saved but matches Default, the saver receives null
        /// with the file path and the method returns true.
        /// </summary>
        public override bool Refresh(ObjectUtil.AssetSaveDelegate assetSaver)
        {
            var refreshed = false;

            if (!SerializedDataEquals(Instance, Saved))
            {
                HardCore.Debug.Log(Channel.Info, () =>
                    String.Format(
                        "{0} Instance differs from Saved: Saving.", typeof(T).FullName));

                // Only throws once a change exists; an unchanged Instance returns false without
                // needing a saver.
                if (assetSaver == null)
                {
                    throw new ArgumentNullException("saver", "No SettingsSaveDelegate to save changed settings!");
                }

                var filepath = new File(SettingsFilepath<T>());
                // Matching the default means no file is needed, since the Saved getter already
                // falls back to a new default-valued object when nothing loads.
                if (SerializedDataEquals(Instance, Default))
                {
                    HardCore.Debug.Log(Channel.Info, () =>
                        String.Format(
                            "{0} Instance the same as Default: Clearing saved data '{1}'.",
                            typeof(T).FullName,
                            filepath));
                    assetSaver(filepath, null);
                }
                else
                {
                    HardCore.Debug.Log(Channel.Info, () =>
                        String.Format(
                            "{0} Instance differs from Default: Saving data '{1}'.",
                            typeof(T).FullName,
                            filepath));
                    assetSaver(filepath, Instance);
                }

                // Either way, clear cached data as the stored asset has changed.
                HardCore.Debug.Log(Channel.Info, () =>
                    String.Format(
                        "Clearing SettingsTypeData<{0}> Instance and Saved!",
                        typeof(T).FullName));

                // Dropping both caches makes the next Instance access rebuild Saved and its clone
                // from whatever the asset now holds.
                saved = default(T);
                instance = default(T);
                refreshed = true;
            }

            return refreshed;
        }

        /// <summary>
        /// Initialized before the constructor body runs, so the constructor's log can already read
        /// it.
        /// </summary>
        private readonly FieldInfo[] SerializedFields = ObjectUtil.SerializedFieldsScriptableObject<T>();

        // Must be set before Saved as the latter uses it for comparison!
        private readonly T defaultValue;
        private T saved;
        private T instance;

        /// <summary>
        /// Two nulls count as equal and one null as different. Otherwise fields are compared with
        /// object.Equals, so reference-type fields without an Equals override compare by identity.
        /// The loop stops at the first differing field after logging it.
        /// </summary>
        private bool SerializedDataEquals(T a, T b)
        {
            var dataEquals = true;

            if (ReferenceEquals(a, null))
            {
                return ReferenceEquals(b, null);
            }
            else if (ReferenceEquals(b, null))
            {
                return false;
            }

            foreach(var serializedField in SerializedFields)
            {
                if (!object.Equals(serializedField.GetValue(a), serializedField.GetValue(b)))
                {
                    HardCore.Debug.Log(Channel.Info, () =>
                        String.Format(
                            "Serialized field {0} {1}.{2} differs: {3} vs {4}!",
                            serializedField.FieldType,
                            typeof(T),
                            serializedField.Name,
                            serializedField.GetValue(a),
                            serializedField.GetValue(b)));

                    dataEquals = false;
                    break;
                }
            }

            return dataEquals;
        }
    }

    /// <summary>
    /// Shared across all settings types; entries are added on first access and are not removed in
    /// this class.
    /// </summary>
    private static Dictionary<Type, SettingsTypeData> sSettingsTypeData = new Dictionary<Type, SettingsTypeData>();
}
