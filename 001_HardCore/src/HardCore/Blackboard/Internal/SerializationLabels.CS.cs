/*
 * Exposes short label strings through read-only properties and keeps a two-way map between CLR
 * types and short type names. The static constructor fills that map first with five primitives,
 * then with every type Types.DerivedFrom<ISerializable> yields, each named by its own
 * SerializableNameAttribute. Any static member access runs that constructor before anything else,
 * so lookups and public AddType<T> calls always see the full registry. Names must be unique, and
 * types are matched by exact type, never by base class.
 */
using System.Collections.Generic;

namespace HardCore.Blackboard.Internal {
    static class SerializationLabels {
        /// <summary>
        /// Label values repeat: SpuidLabel, SeedLabel and SecondLabel are all "S", and RowLabel and
        /// RowsLabel are both "R", so a label does not identify its field without context.
        /// </summary>
        public static string VersionLabel { get { return sVersionLabel; } }

        public static string NullLabel { get { return sNullLabel; } }
        public static string CountLabel { get { return sCountLabel; } }

        public static string TypeLabel { get { return sTypeLabel; } }
        public static string KeyLabel { get { return sKeyLabel; } }
        public static string ValueLabel { get { return sValueLabel; } }

        public static string ListLabel { get { return sListLabel; } }
        public static string DictionaryLabel { get { return sDictionaryLabel; } }
        public static string OrderedDictionaryLabel { get { return sOrderedDictionaryLabel; } }

        public static string SpuidFactoryLabel { get { return sSpuidFactoryLabel; } }
        public static string SpuidLabel { get { return sSpuidLabel; } }
        public static string SeedLabel { get { return sSeedLabel; } }

        public static string DatabaseLabel { get { return sDatabaseLabel; } }
        public static string TableLabel { get { return sTableLabel; } }
        public static string RowLabel { get { return sRowLabel; } }
        public static string EntriesLabel { get { return sEntriesLabel; } }
        public static string ColumnsLabel { get { return sColumnsLabel; } }
        public static string RowsLabel { get { return sRowsLabel; } }

        public static string YearLabel { get { return sYearLabel; } }
        public static string MonthLabel { get { return sMonthLabel; } }
        public static string DayLabel { get { return sDayLabel; } }
        public static string HourLabel { get { return sHourLabel; } }
        public static string MinuteLabel { get { return sMinuteLabel; } }
        public static string SecondLabel { get { return sSecondLabel; } }
        public static string MillisecondLabel { get { return sMillisecondLabel; } }


        /// <summary>
        /// Calling this runs the static constructor first, so built-in and attribute names are
        /// already reserved and take part in the duplicate check.
        /// </summary>
        public static void AddType<T>(string name) {
            if (null == name)
                throw new System.ArgumentNullException("name");
            AddType(typeof(T), name);
        }

        /// <summary>
        /// GetType gives the exact runtime type, so a subclass is found only under its own name; an
        /// unregistered type makes the indexer throw KeyNotFoundException.
        /// </summary>
        public static string GetTypeName(ISerializable serializableObj) {
            if (null == serializableObj)
                throw new System.ArgumentNullException("serializableObj");
            return sTypeToName[serializableObj.GetType()];
        }

        /// <summary>
        /// Uses the compile-time T, e.g. GetTypeName&lt;int&gt;() returns "SI"; an unknown T throws
        /// KeyNotFoundException.
        /// </summary>
        public static string GetTypeName<T>() {
            return sTypeToName[typeof(T)];
        }

        /// <summary>
        /// Reverse lookup, e.g. "SB" returns typeof(bool); an unknown name throws
        /// KeyNotFoundException.
        /// </summary>
        public static System.Type GetNameType(string serializableName) {
            if (null == serializableName)
                throw new System.ArgumentNullException("serializableName");
            return sNameToType[serializableName];
        }

        /// <summary>
        /// Static field initializers, including the two dictionaries declared below, run before
        /// this body, so AddType can use them here; an exception thrown here becomes a
        /// TypeInitializationException and leaves the class unusable.
        /// </summary>
        static SerializationLabels() {
            AddType<bool>("SB");
            AddType<int>("SI");
            AddType<uint>("SU");
            AddType<float>("SF");
            AddType<string>("SS");
            // Abstract types are included, so they too must carry the attribute.
            foreach (System.Type type in Types.DerivedFrom<ISerializable>(Types.Options.IncludeAbstract)) {
                // With inherit false, only an attribute declared on the type itself counts; a
                // subclass does not reuse its base's name.
                System.Object[] attributes = type.GetCustomAttributes(typeof(SerializableNameAttribute), false);
                if (0 != attributes.Length) {
                    string name = ((SerializableNameAttribute)attributes[0]).Name;
                    AddType(type, name);
                }
                else {
                    throw new MissingAttributeException<SerializableNameAttribute>(typeof(ISerializable), type);
                }
            }
        }

        /// <summary>
        /// Only names are checked: adding a known type under a new name replaces its sTypeToName
        /// entry while the old name still maps to it.
        /// </summary>
        private static void AddType(System.Type type, string name) {
            // E.g. a type whose attribute names it "SB" throws here, since bool reserved "SB"
            // first.
            if (sNameToType.ContainsKey(name)) {
                throw new System.InvalidOperationException(string.Format("Duplicate {0} name '{1}' for {2}: already reserved by {3}!",
                                                                         typeof(ISerializable).FullName,
                                                                         name,
                                                                         type.FullName,
                                                                         sNameToType[name]));
            }
            sTypeToName[type] = name;
            sNameToType[name] = type;
        }

        static string   sVersionLabel           = "VR";

        static string   sNullLabel              = "N";
        static string   sCountLabel             = "C";

        static string   sTypeLabel              = "T";
        static string   sKeyLabel               = "K";
        static string   sValueLabel             = "V";

        static string   sListLabel              = "L";
        static string   sDictionaryLabel        = "D";
        static string   sOrderedDictionaryLabel = "O";

        static string   sSpuidFactoryLabel      = "F";
        static string   sSpuidLabel             = "S";
        static string   sSeedLabel              = "S";

        static string   sDatabaseLabel          = "D";
        static string   sTableLabel             = "T";
        static string   sRowLabel               = "R";
        static string   sEntriesLabel           = "E";
        static string   sColumnsLabel           = "C";
        static string   sRowsLabel              = "R";

        static string   sYearLabel              = "Y";
        static string   sMonthLabel             = "M";
        static string   sDayLabel               = "D";
        static string   sHourLabel              = "H";
        static string   sMinuteLabel            = "N";
        static string   sSecondLabel            = "S";
        static string   sMillisecondLabel       = "L";


        static Dictionary<System.Type, string>  sTypeToName = new Dictionary<System.Type, string>();
        static Dictionary<string, System.Type>  sNameToType = new Dictionary<string, System.Type>();
    }
}
