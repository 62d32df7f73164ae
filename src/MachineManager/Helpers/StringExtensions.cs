using System.Text;

namespace MachineManager.Helpers
{
  public static class StringExtensions
  {
    /// <summary>
    /// Splits a name on its capitals and lower-cases it: "MachineGroup" gives "machine-group".
    /// </summary>
    public static string ToDashCase(this string value)
    {
      var result = new StringBuilder();
      for (int i = 0; i < value.Length; i++)
      {
        if (i > 0 && char.IsUpper(value[i])) result.Append('-');
        result.Append(char.ToLowerInvariant(value[i]));
      }
      return result.ToString();
    }
  }
}
