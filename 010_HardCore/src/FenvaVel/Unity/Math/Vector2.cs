using UnityEngine;
using System;
using System.Globalization;

namespace FenvaVel.Unity.Math
{
    public static class Vector2
    {
        /// <summary>
        /// Parses the vector string to a Vector2.
        /// 
        /// The input may be enclosed in parentheses: (2, 3) can also be parsed as 2, 3.
        /// </summary>
        /// <returns>The parsed vector 2.</returns>
        /// <param name="vecStr">Vec string.</param>
        public static UnityEngine.Vector2 Parse(string vecStr)
        {
            if (vecStr == null) { throw new ArgumentNullException("vecStr"); }

            // Trim strips every leading and trailing parenthesis, not only one matched pair.
            // Fields after the second are ignored.
            string[] vecData = vecStr.Trim("()".ToCharArray()).Split(",".ToCharArray());
            if (vecData.Length < 2) { throw new FormatException(String.Format("vecStr ({0}) is not a comma-separated set of at least two data points!", vecStr)); }

            // float.Parse uses the invariant culture, so the decimal separator is always a dot.
            // It throws FormatException on a bad number.
            return new UnityEngine.Vector2 (float.Parse(vecData[0], CultureInfo.InvariantCulture), float.Parse(vecData[1], CultureInfo.InvariantCulture));
        }
    }
}
