/*
 * Strips only leading newlines, tabs and spaces; carriage returns stay.
 */
namespace HardCore.Blackboard.Internal
{
  internal static class StringExtensions
  {
    public static string TrimLeadingWhitespace(this string str)
    {
      return str.TrimStart("\n\t ".ToCharArray());
    }
  }
}
