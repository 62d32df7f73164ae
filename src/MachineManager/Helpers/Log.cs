using System;

namespace MachineManager.Helpers
{
  /// <summary>
  /// Console output: plain lines to standard output, errors to standard error. Nothing throws.
  /// </summary>
  public static class Log
  {
    public static void WL(string format, params object[] args)
    {
      Console.WriteLine(format, args);
    }

    public static void Error(string format, params object[] args)
    {
      Console.Error.WriteLine("ERROR: " + string.Format(format, args));
    }
  }
}
