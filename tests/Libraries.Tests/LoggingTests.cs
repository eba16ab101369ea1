/*
 * Sends Logging.Logger output through NLog to one in-memory target. Its layout renders level,
 * caller, nested scopes, the "channel" scope item, message and exception type, separated by '|'.
 * The static constructor registers the layout renderers from Logger's assembly and installs the
 * configuration once. Every test instance clears the shared log list and then compares whole
 * rendered lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Logging;
using NLog.Config;
using NLog.Targets;
using Xunit;

namespace Libraries.Tests
{
  public class LoggingTests
  {
    private static readonly MemoryTarget Target;

    static LoggingTests()
    {
      // This runs before the layout below is built, so that renderers such as ${stack} from
      // Logger's assembly are known.
      ConfigurationItemFactory.Default.RegisterItemsFromAssembly(typeof(Logger).Assembly);
      Target = new MemoryTarget { Layout = "${level}|${stack}|${ndlc}|${mdlc:item=channel}|${message}|${exception:format=type}" };
      var config = new LoggingConfiguration();
      // Only Debug through Fatal reach the target, which is why Trace is disabled in the level
      // test.
      config.AddRule(NLog.LogLevel.Debug, NLog.LogLevel.Fatal, Target);
      NLog.LogManager.Configuration = config;
    }

    public LoggingTests()
    {
      // xUnit builds a new instance for each test, so each test starts with an empty log list.
      Target.Logs.Clear();
    }

    [Fact]
    public void Logs_through_NLog_with_the_caller_and_scopes()
    {
      var logger = Logger.Default;
      using (logger.BeginScope("Device {0}", 7))
      using (logger.BeginScope(new Dictionary<string, object> { { "channel", 2 } }))
      {
        logger.LogWarning("Stream {0} lost", "main");
        logger.LogError(new TimeoutException(), "failed");
      }
      // Critical is written as Fatal; it is logged outside both scopes, so the scope fields are
      // empty.
      logger.Log(LogLevel.Critical, "stopped");
      Assert.Equal(3, Target.Logs.Count);
      // The stack field is an optional file name, the line in brackets and then class::method of
      // the caller.
      Assert.Matches(@"^Warn\|(LoggingTests\.cs)?\(\d+\): LoggingTests::Logs_through_NLog_with_the_caller_and_scopes\|Device 7\|2\|Stream main lost\|$", Target.Logs[0]);
      Assert.EndsWith("|Device 7|2|failed|System.TimeoutException", Target.Logs[1]);
      Assert.StartsWith("Fatal|", Target.Logs[2]);
      Assert.EndsWith("|||stopped|", Target.Logs[2]);
    }

    [Fact]
    public void Stack_renders_empty_for_an_event_without_a_stack_trace()
    {
      // With ThrowExceptions on, a failing renderer throws instead of rendering empty, so the
      // empty stack field here is real output.
      NLog.LogManager.ThrowExceptions = true;
      try
      {
        Assert.Equal("Info||||m|", Target.Layout.Render(new NLog.LogEventInfo(NLog.LogLevel.Info, "x", "m")));
      }
      finally
      {
        NLog.LogManager.ThrowExceptions = false;
      }
    }

    [Fact]
    public void Device_floats_parse_with_a_dot_whatever_the_culture()
    {
      // ParseAsFloat is static, so it is invoked with a null target.
      var parse = typeof(Logger).Assembly.GetType("VMSManagedDevices.Onvif.XmlUtils").GetMethod("ParseAsFloat");
      var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
      // de-DE uses a comma as its decimal separator, so a culture-bound parse would not give 1.5.
      System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
      try
      {
        Assert.Equal(1.5f, parse.Invoke(null, new object[] { "1.5" }));
      }
      finally
      {
        System.Threading.Thread.CurrentThread.CurrentCulture = culture;
      }
    }

    [Fact]
    public void Scopes_by_kind_of_state()
    {
      var logger = Logger.Default;
      // A null state and an empty list of pairs both give the same scope object.
      var none = logger.BeginScope<object>(null);
      Assert.Same(none, logger.BeginScope(Enumerable.Empty<KeyValuePair<string, object>>()));
      none.Dispose();
      using (logger.BeginScope(new KeyValuePair<string, object>("channel", 4)))
      using (logger.BeginScope(42))
        logger.LogInformation("x");
      Assert.EndsWith("|42|4|x|", Target.Logs.Single());
      // The extension formats the scope name itself, so a bad format throws to its caller.
      Assert.Throws<FormatException>(() => logger.BeginScope("{1}", 0));
    }

    [Fact]
    public void Levels_filter_and_failures_are_swallowed()
    {
      var logger = Logger.Default;
      // Trace is below the rule and None is never enabled.
      Assert.False(logger.IsEnabled(LogLevel.Trace));
      Assert.True(logger.IsEnabled(LogLevel.Debug));
      Assert.False(logger.IsEnabled(LogLevel.None));
      var built = 0;
      // A message factory runs only when its level is enabled: the trace one is skipped and the
      // debug one runs, so built is 1.
      logger.LogTrace(() => (++built).ToString());
      logger.LogDebug(() => (++built).ToString());
      Assert.Equal(1, built);
      // A factory that throws is swallowed and writes nothing, so only the "2" line and the
      // exception line remain.
      logger.LogDebug(() => { throw new InvalidOperationException(); });
      logger.LogInformation(new ArgumentException());
      Assert.Equal(2, Target.Logs.Count);
      Assert.EndsWith("|System.ArgumentException", Target.Logs[1]);
    }
  }
}
