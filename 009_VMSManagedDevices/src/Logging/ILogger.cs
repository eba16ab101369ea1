/*
 * Defines the logging contract: scopes, a level check, and two Log shapes (format-plus-args, or a
 * lazy message generator).
 */
using System;

namespace Logging
{
  public interface ILogger
  {
    IDisposable BeginScope<TState>(TState state);
    bool IsEnabled(LogLevel logLevel);

    void Log(LogLevel level, Exception exception, string message, params object[] args);

    void Log(LogLevel level, Exception exception, Func<string> messageGenerator);
  }
}
