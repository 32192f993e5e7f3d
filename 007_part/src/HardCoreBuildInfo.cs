/*
 * Loads KEY=VALUE text resources named in DataFiles when the component wakes, parses each listed
 * attribute into its declared type, and stores the results in one Hashtable per filename. Awake
 * calls LoadBuildFiles, which splits each file's text with ParseBuildInfoFile and pulls each
 * attribute out through Read. Get then casts a stored value back to the caller's type, so it only
 * returns loaded data after Awake has run. An attribute that is missing or fails to parse is left
 * out of its table.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using HardCore;
using UnityEngine;

/// <summary>
/// Retrieves build information stored as text resources. Each configured data file holds
/// KEY=VALUE lines, and the attributes listed for the file are parsed into the matching type.
/// The parsed values are kept in a Hashtable per file.
/// </summary>
[AddComponentMenu("HardCore/Debug/Build Info")]
public class HardCoreBuildInfo : MonoBehaviour
{
    [Serializable]
    public enum AttributeType
    {
        Int,

        Float,

        String,

        Bool
    }

    [Serializable]
    public class Attribute
    {
        public AttributeType Type;

        public string Name;
    }

    [Serializable]
    public class DataFile
    {
        public string Filename;

        public List<Attribute> Attributes = new List<Attribute>();
    }

    public List<DataFile> DataFiles = new List<DataFile>();

    /// <summary>
    /// Unity calls Reset when the component is added or reset in the editor; it fills the list with
    /// two default data files and their attributes.
    /// </summary>
    private void Reset()
    {
        var jenkinsInfo = new DataFile { Filename = "JenkinsInfo" };
        jenkinsInfo.Attributes.Add(new Attribute { Type = AttributeType.Int, Name = "BuildNum"});
        DataFiles.Add(jenkinsInfo);

        var perforceInfo = new DataFile { Filename = "PerforceInfo" };
        perforceInfo.Attributes.Add(new Attribute { Type = AttributeType.Int, Name = "Changelist" });
        perforceInfo.Attributes.Add(new Attribute { Type = AttributeType.String, Name = "Project" });
        DataFiles.Add(perforceInfo);
    }

    /// <summary>
    /// Keyed by DataFile.Filename and filled only by LoadBuildFiles.
    /// </summary>
    private readonly Dictionary<string, Hashtable> buildFileAttributes = new Dictionary<string, Hashtable>();

    /// <summary>
    /// An unknown filename throws KeyNotFoundException. A missing attribute yields null from the
    /// Hashtable, which throws when cast to a value type such as int but gives null for string. A
    /// stored value of another type, such as Get&lt;float&gt; on an int, throws
    /// InvalidCastException.
    /// </summary>
    public T Get<T>(string filename, string attribute)
    {
        return (T) buildFileAttributes[filename][attribute];
    }

    /// <summary>
    /// Splits on '\n' only; a trailing '\r' on a KEY=VALUE line is removed by Trim, so " BuildNum =
    /// 42\r" becomes "BuildNum=42". Lines without '=' and whitespace-only lines pass through
    /// unchanged.
    /// </summary>
    public static string[] ParseBuildInfoFile(string text)
    {
        return text.Split("\n".ToCharArray())
            // Skip empty lines
            .Where(line => !string.IsNullOrEmpty(line))
            // Strip whitespace around the key and the value
            .Select(line =>
            {
                var assignmentIndex = line.IndexOf('=');
                if (assignmentIndex >= 0)
                {
                    return line.Substring(0, assignmentIndex).Trim() + "=" + line.Substring(assignmentIndex + 1).Trim();
                }
                
                return line;
            }).ToArray();
    }

    public static bool Read<T>(string[] textLines, string attributeName, out T value)
    {
        var foundValue = false;

        value = default(T);

        // Matching on the name plus '=' keeps "Build" from matching "BuildNum=7". The match is
        // case-sensitive, and with duplicate keys the first line wins.
        var currentLine = Array.Find(textLines, tl => tl.StartsWith(attributeName + "="));
        if (currentLine != null)
        {
            // Takes everything after the first '=', so a value may itself contain '='.
            var valueString = currentLine.Substring(currentLine.IndexOf('=') + 1);
            if (typeof(T) == typeof(int))
            {
                int v;
                if (int.TryParse(valueString, out v))
                {
                    foundValue = true;
                    // Boxing through object is needed because C# cannot convert int straight to an
                    // open T.
                    value = (T) (object) v;
                }
            } else if (typeof(T) == typeof(float))
            {
                float v;
                // Parses with the invariant culture, so the value reads the same whatever the
                // culture of the machine.
                if (float.TryParse(valueString, NumberStyles.Float, CultureInfo.InvariantCulture, out v))
                {
                    foundValue = true;
                    value = (T) (object) v;
                }
            } else if (typeof(T) == typeof(string))
            {
                // An empty value counts as not found.
                if (!string.IsNullOrEmpty(valueString))
                {
                    foundValue = true;
                    value = (T) (object) valueString;
                }
            } else if (typeof(T) == typeof(bool))
            {
                bool v;
                if (bool.TryParse(valueString, out v))
                {
                    foundValue = true;
                    value = (T) (object) v;
                }
            } else
            {
                // Any other T logs an error and returns false with value left at its default.
                HardCore.Debug.Error("Unhandled type '" + typeof(T).FullName + "'!");
            }
        }

        return foundValue;
    }

    void Awake()
    {
        LoadBuildFiles();
    }

    private void LoadBuildFiles()
    {
        foreach (var dataFile in DataFiles)
        {
            // A repeated filename throws, leaving tables already built for earlier files in place.
            if (buildFileAttributes.ContainsKey(dataFile.Filename))
            {
                throw new InvalidOperationException("Duplicate build file resources filename: " + dataFile.Filename + "!");
            }

            var attributes = new Hashtable();

            // The table is registered before loading, so a missing resource still gives an empty
            // table and Get then fails on the attribute, not the filename.
            buildFileAttributes[dataFile.Filename] = attributes;

            // They'll be in the form of KEY=VALUE, one per line.
            // We want to ignore empty lines and surrounding whitespace, though.
            var fileText = Resources.Load(dataFile.Filename) as TextAsset;
            // Null when no resource has this name or it is not a TextAsset.
            if (fileText != null)
            {
                var lines = ParseBuildInfoFile(fileText.text);

                foreach (var attr in dataFile.Attributes)
                {
                    switch (attr.Type)
                    {
                        case AttributeType.Int:
                            int intValue;
                            if (Read(lines, attr.Name, out intValue))
                            {
                                attributes[attr.Name] = intValue;
                            }
                            break;
                        case AttributeType.Float:
                            float floatValue;
                            if (Read(lines, attr.Name, out floatValue))
                            {
                                attributes[attr.Name] = floatValue;
                            }
                            break;
                        case AttributeType.String:
                            var stringValue = string.Empty;
                            if (Read(lines, attr.Name, out stringValue))
                            {
                                attributes[attr.Name] = stringValue;
                            }
                            break;
                        case AttributeType.Bool:
                            bool boolValue;
                            if (Read(lines, attr.Name, out boolValue))
                            {
                                attributes[attr.Name] = boolValue;
                            }
                            break;
                    }
                }
            }
        }
    }
}
