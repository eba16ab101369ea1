namespace Logging
{
  /// <summary>
  /// The library's logger: one NLog logger named "VMSManagedDevices"; NLog's configuration decides
  /// where its entries go.
  /// </summary>
  public static class Logger
  {
    public static ILogger Default { get; } = NLogLogger.CreateLogger("VMSManagedDevices");
  }
}
