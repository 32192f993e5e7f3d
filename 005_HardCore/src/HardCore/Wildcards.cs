/*
 * Escapes and restores characters in file names as '%' plus two lowercase hex digits, and holds
 * the wildcard characters that PathName rejects or allows.
 */
using System;

namespace HardCore
{
    public class Wildcards
    {
        public const string WildcardChars = "*?";

        /// <summary>
        /// Describes a file-name transform; AsIs is the one that returns its input unchanged.
        /// </summary>
        public delegate string Action(string filename);

        public static string AsIs(string filename)
        { return filename; }

        // P4 specifies some special usage for these characters
        private const string P4Chars = "@#";

        // Perforce status script require special escape sequence for these characters
        private const string P4SpecialChar = "%";

        public static string ConvertP4(string filename)
        {
            // '%' is escaped first so that the '%' added by the later escapes is not escaped
            // again. RestoreP4 undoes the steps in reverse order. Example: "a%40" becomes "a%2540"
            // and restores to "a%40".
            string p4FriendlyFilename = ConvertChars(filename, P4SpecialChar);
            p4FriendlyFilename        = ConvertChars(p4FriendlyFilename, P4Chars);
            return p4FriendlyFilename;
        }

        public static string RestoreP4(string filename)
        {
            string p4Restored = RestoreChars(filename, P4Chars);
            p4Restored = RestoreChars(p4Restored, P4SpecialChar);
            return p4Restored;
        }

        public static string ConvertChars(string filename, string chars)
        {
            string sequenceFilename = filename;
            foreach (var c in chars)
            {
                // Example: ' ' becomes "%20" and '#' becomes "%23". Convert.ToByte throws
                // OverflowException for any character above 255.
                sequenceFilename = sequenceFilename.Replace(c.ToString(), "%" + String.Format("{0:x2}", Convert.ToByte(c)));
            }
            return sequenceFilename;
        }

        public static string RestoreChars(string filename, string chars)
        {
            string sequenceFilename = filename;
            foreach (var c in chars)
            {
                sequenceFilename = sequenceFilename.Replace("%" + String.Format("{0:x2}", Convert.ToByte(c)), c.ToString());
            }
            return sequenceFilename;
        }
    }
}
