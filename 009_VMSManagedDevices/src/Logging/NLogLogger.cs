/*
 * Adapts ILogger onto an NLog logger fetched by name; CreateLogger is the only way to build one,
 * because the constructor is private. Levels map by ordinal, and write failures are swallowed.
 * String scopes go onto NLog's nested logical-context stack, and key/value scopes go into its
 * mapped logical context.
 */
using System.Collections.Generic;
using System.Linq;
using NLog;

namespace Logging
{
  internal class NLogLogger : ILogger
  {
    private readonly NLog.Logger _logger;

    private NLogLogger(string name)
    {
      _logger = NLog.LogManager.GetLogger(name);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public void Log(LogLevel level, System.Exception exception, string message, params object[] args)
    {
      // Any exception raised while writing is swallowed, so logging never breaks the calling code.
      try
      {
        // Ordinals line up one to one: for example, Information (2) becomes NLog Info and None (6)
        // becomes Off.
        _logger.Log(NLog.LogLevel.FromOrdinal((int) level), exception, message, args);
      }
      catch
      {
      }
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public void Log(LogLevel level, System.Exception exception, System.Func<string> messageGenerator)
    {
      try
      {
        // The lambda adapts the Func to NLog's generator delegate; NLog invokes it, this method
        // does not.
        _logger.Log(NLog.LogLevel.FromOrdinal((int) level), exception, () => messageGenerator.Invoke());
      }
      catch
      {
      }
    }

    public bool IsEnabled(LogLevel logLevel)
    {
      return _logger.IsEnabled(NLog.LogLevel.FromOrdinal((int) logLevel));
    }

    public System.IDisposable BeginScope<TState>(TState state)
    {
      // A null state opens no scope, but callers still receive something disposable.
      if (state == null)
      {
        return NullScope.Instance;
      }

      try
      {
        if (state is string str)
          return Push(str);

        // A single pair is not a sequence, so it is wrapped in a one-item list.
        if (state is KeyValuePair<string, object> pair)
          return SetScoped(new List<KeyValuePair<string, object>>
          {
            pair
          });

        if (state is IEnumerable<KeyValuePair<string, object>> enumerable)
        {
          var list = enumerable.ToList();
          return !list.Any() ? NullScope.Instance : SetScoped(list);
        }

        // Any other state falls back to its ToString text and is pushed like a string scope.
        var state1 = state +"";
        return Push(state1);
      }
      catch
      {
        return NullScope.Instance;
      }
    }

    internal static ILogger CreateLogger(string name)
    {
      return new NLogLogger(name);
    }

    private System.IDisposable Push(string scope)
    {
      return NLog.NestedDiagnosticsLogicalContext.Push(scope);
    }

    private System.IDisposable SetScoped(IReadOnlyList<KeyValuePair<string, object>> scope)
    {
      return NLog.MappedDiagnosticsLogicalContext.SetScoped(scope);
    }
  }
}
