/*
 * Extension methods over ILogger that fix the level by method name and fill in the arguments the
 * two core Log overloads need, passing a null exception where none is given. Each level has five
 * shapes: format with args, exception plus format, lazy generator, exception plus generator, and
 * exception alone. Every method carries TracingIgnoreStackFrameAttribute. StackLayoutRenderer
 * skips frames whose method has that attribute or whose declaring type is LoggerExtensions or
 * implements ILogger, so the rendered stack entry names the caller, not these wrappers.
 */
namespace Logging
{
  public static class LoggerExtensions
  {
    /// <summary>
    /// Calls the generic BeginScope with the static type IEnumerable&lt;KeyValuePair&lt;string,
    /// object&gt;&gt;. NLogLogger copies such a sequence to a list and returns NullScope when it is
    /// empty; otherwise it sets the pairs as scoped properties until the result is disposed.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static System.IDisposable BeginScope(this ILogger logger, System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>> fields)
    {
      return logger.BeginScope<System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, object>>>(fields);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static System.IDisposable BeginScope(this ILogger logger, string name, params object[] args)
    {
      // The text is formatted here, before BeginScope runs, so a malformed format or a null name
      // throws from this method and NLogLogger's catch does not absorb it; for example
      // BeginScope("Device {0}", 7) opens the scope "Device 7".
      return logger.BeginScope<string>(string.Format(name, args));
    }

    /// <summary>
    /// The caller picks the level at run time, and the exception slot is always null here.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void Log(this ILogger logger, LogLevel level, string message, params object[] args)
    {
      logger.Log(level, null, message, args);
    }

    /// <summary>
    /// Critical has ordinal 5, which NLogLogger maps through NLog.LogLevel.FromOrdinal to NLog's
    /// Fatal level.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogCritical(this ILogger logger, string message, params object[] args)
    {
      logger.Log(LogLevel.Critical, null, message, args);
    }

    /// <summary>
    /// Passing the exception separately hands it to NLog as the event's exception instead of
    /// folding it into the formatted text.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogCritical(this ILogger logger, System.Exception exception, string message, params object[] args)
    {
      logger.Log(LogLevel.Critical, exception, message, args);
    }

    /// <summary>
    /// Generator overloads pass the Func on unevaluated, so the message text is built inside the
    /// logger and not at the call site.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogCritical(this ILogger logger, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Critical, null, messageGenerator);
    }

    /// <summary>
    /// Combines both: the exception is attached and the text is still produced lazily.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogCritical(this ILogger logger, System.Exception exception, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Critical, exception, messageGenerator);
    }

    /// <summary>
    /// Exception-only overloads pass null for both message and args, so the exception is the
    /// event's whole payload.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogCritical(this ILogger logger, System.Exception exception)
    {
      logger.Log(LogLevel.Critical, exception, null, null);
    }

    /// <summary>
    /// Debug, ordinal 1, maps to NLog's Debug level.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogDebug(this ILogger logger, string message, params object[] args)
    {
      logger.Log(LogLevel.Debug, null, message, args);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogDebug(this ILogger logger, System.Exception exception, string message, params object[] args)
    {
      logger.Log(LogLevel.Debug, exception, message, args);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogDebug(this ILogger logger, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Debug, null, messageGenerator);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogDebug(this ILogger logger, System.Exception exception, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Debug, exception, messageGenerator);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogDebug(this ILogger logger, System.Exception exception)
    {
      logger.Log(LogLevel.Debug, exception, null, null);
    }

    /// <summary>
    /// Error, ordinal 4, maps to NLog's Error; these overloads mirror the Critical set one for one.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogError(this ILogger logger, string message, params object[] args)
    {
      logger.Log(LogLevel.Error, null, message, args);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogError(this ILogger logger, System.Exception exception, string message, params object[] args)
    {
      logger.Log(LogLevel.Error, exception, message, args);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogError(this ILogger logger, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Error, null, messageGenerator);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogError(this ILogger logger, System.Exception exception, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Error, exception, messageGenerator);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogError(this ILogger logger, System.Exception exception)
    {
      logger.Log(LogLevel.Error, exception, null, null);
    }

    /// <summary>
    /// Information, ordinal 2, maps to NLog's Info level.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogInformation(this ILogger logger, string message, params object[] args)
    {
      logger.Log(LogLevel.Information, null, message, args);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogInformation(this ILogger logger, System.Exception exception, string message, params object[] args)
    {
      logger.Log(LogLevel.Information, exception, message, args);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogInformation(this ILogger logger, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Information, null, messageGenerator);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogInformation(this ILogger logger, System.Exception exception, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Information, exception, messageGenerator);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogInformation(this ILogger logger, System.Exception exception)
    {
      logger.Log(LogLevel.Information, exception, null, null);
    }

    /// <summary>
    /// Trace is ordinal 0, the lowest level, and maps to NLog's Trace.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogTrace(this ILogger logger, string message, params object[] args)
    {
      logger.Log(LogLevel.Trace, null, message, args);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogTrace(this ILogger logger, System.Exception exception, string message, params object[] args)
    {
      logger.Log(LogLevel.Trace, exception, message, args);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogTrace(this ILogger logger, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Trace, null, messageGenerator);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogTrace(this ILogger logger, System.Exception exception, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Trace, exception, messageGenerator);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogTrace(this ILogger logger, System.Exception exception)
    {
      logger.Log(LogLevel.Trace, exception, null, null);
    }

    /// <summary>
    /// Warning, ordinal 3, maps to NLog's Warn level.
    /// </summary>
    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogWarning(this ILogger logger, string message, params object[] args)
    {
      logger.Log(LogLevel.Warning, null, message, args);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogWarning(this ILogger logger, System.Exception exception, string message, params object[] args)
    {
      logger.Log(LogLevel.Warning, exception, message, args);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogWarning(this ILogger logger, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Warning, null, messageGenerator);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogWarning(this ILogger logger, System.Exception exception, System.Func<string> messageGenerator)
    {
      logger.Log(LogLevel.Warning, exception, messageGenerator);
    }

    [Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute]
    public static void LogWarning(this ILogger logger, System.Exception exception)
    {
      logger.Log(LogLevel.Warning, exception, null, null);
    }
  }
}
