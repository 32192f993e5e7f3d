/*
 * Holds an inspector-edited list of named widget entries, each pairing a Ugi with an audio clip
 * name and typed override fields, and looks entries up by name. The indexer lazily rebuilds a name
 * dictionary whenever its count differs from the list's, skipping unnamed entries, so later
 * duplicates overwrite earlier ones. Data.GetSpecified and GetLookupString read one value from a
 * matching override.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UgiSelection : MonoBehaviour
{
    public enum Specified { HoldTime, PoliceImage, LookupString, Sprite }
    public enum PoliceSprite { PolicePortrait, ActivePlayer, OtherPlayer, YourBobbleHead, OtherBobbleHead }

    [Serializable]
    public struct SpecifiedField
    {
        public Specified Specified;
        public string Key;
        public bool BoolValue;
        public int IntValue;
        public float FloatValue;
        public string StringValue;
        public Sprite SpriteValue;

        public SpecifiedField(Specified ov) { Specified = ov; Key = string.Empty; BoolValue = false; IntValue = 0; FloatValue = 0f; StringValue = string.Empty; SpriteValue = null; }

        /// <summary>
        /// Fixed ordering key in which Sprite ranks before LookupString even though the enum
        /// declares them the other way round.
        /// </summary>
        public int SortRank { get { switch (Specified) { case Specified.HoldTime: return 0; case Specified.PoliceImage: return 1; case Specified.Sprite: return 2; case Specified.LookupString: return 3; } return 4; } }
    }

    [Serializable]
    public struct Data
    {
        public string UgiName;
        public Ugi Ugi;
        public string AudioClip;
        public List<SpecifiedField> Specified;

        /// <summary>
        /// Uses the first field of that kind and reads the member that matches T, with enums read
        /// from IntValue; asking for a PoliceSprite returns the stored int as that enum. Any other
        /// T, or no matching field, returns defaultValue.
        /// </summary>
        public T GetSpecified<T>(UgiSelection.Specified specified, T defaultValue)
        {
            var index = Specified.FindIndex(sf => sf.Specified == specified);
            if (index >= 0)
            {
                if (typeof(T) == typeof(bool)) { defaultValue = (T) (object) Specified[index].BoolValue; }
                else if (typeof(T) == typeof(int)) { defaultValue = (T) (object) Specified[index].IntValue; }
                else if (typeof(T) == typeof(float)) { defaultValue = (T) (object) Specified[index].FloatValue; }
                else if (typeof(T) == typeof(string)) { defaultValue = (T) (object) Specified[index].StringValue; }
                else if (typeof(T).IsEnum) { defaultValue = (T) (object) Specified[index].IntValue; }
                else if (typeof(T) == typeof(Sprite)) { defaultValue = (T) (object) Specified[index].SpriteValue; }
            }
            return defaultValue;
        }

        /// <summary>
        /// Needs both the LookupString kind and an exact Key match, and returns null, not an empty
        /// string, when nothing matches.
        /// </summary>
        public string GetLookupString(string key)
        {
            string value = null;
            var index = Specified.FindIndex(sf => sf.Specified == UgiSelection.Specified.LookupString && sf.Key == key);
            if (index >= 0)
            {
                value = Specified[index].StringValue;
            }
            return value;
        }
    }

    public List<Data> Links;

    /// <summary>
    /// Name-keyed cache of Links, rebuilt by the indexer.
    /// </summary>
    private Dictionary<string, Data> lookup = new Dictionary<string, Data>();

    public Data? this[string ugiName]
    {
        get
        {
            // Rebuilds only when the counts differ; with repeated or empty names the counts stay
            // unequal, so every read rebuilds.
            if (lookup.Count != Links.Count)
            {
                lookup.Clear();
                Links.ForEach(l => { if (!string.IsNullOrEmpty(l.UgiName)) { lookup[l.UgiName] = l; } });
            }

            // Null means the name is unknown; a found Data is returned as a struct copy.
            Data? result = null;
            if (lookup.ContainsKey(ugiName)) { result = lookup[ugiName]; }
            return result;
        }
    }
}
