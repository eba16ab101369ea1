using System;
using System.Collections.Generic;
using Logging;

namespace VMSManagedDevices.Example
{
  /// <summary>
  /// Logs through the library's public Logging members, as device code does: text and field
  /// scopes, the level extensions, a lazily built message and an exception.
  /// </summary>
  internal static class Program
  {
    private static void Main()
    {
      var logger = Logger.Default;
      Console.WriteLine("Trace enabled: {0}, Debug enabled: {1}", logger.IsEnabled(LogLevel.Trace), logger.IsEnabled(LogLevel.Debug));

      using (logger.BeginScope("Device {0}", 7))
      {
        logger.LogInformation("Connecting to {0}", "camera-7.local");
        using (logger.BeginScope(new Dictionary<string, object> { { "channel", 2 } }))
        {
          logger.LogDebug(() => "built only when Debug is enabled");
          logger.LogTrace(() => { throw new InvalidOperationException("never built: Trace is off"); });
          logger.LogWarning("Stream {0} reconnects", "main");
        }
        logger.LogError(new TimeoutException("no answer in 5 s"), "Configuration worker failed");
      }
      logger.Log(LogLevel.Critical, "Device {0} stopped", 7);
    }
  }
}
