/*
 * Supplies the ${stack} layout value. It asks NLog to capture stack traces with source info, then,
 * starting at the event's user frame, picks the first frame outside the logging plumbing and
 * renders it as file(line): Type::Method.
 */
namespace Logging
{
  [NLog.LayoutRenderers.LayoutRenderer("stack")]
  internal class StackLayoutRenderer : NLog.LayoutRenderers.LayoutRenderer, NLog.Internal.IUsesStackTrace
  {
    public NLog.Config.StackTraceUsage StackTraceUsage => NLog.Config.StackTraceUsage.WithSource;

    protected override void Append(System.Text.StringBuilder builder, NLog.LogEventInfo logEvent)
    {
      var stackFrames = logEvent.StackTrace?.GetFrames();
      builder.Append(FormatStackFrame(GetLowerStackFrame(logEvent.StackTrace, logEvent.UserStackFrameNumber)));
    }

    private static string FormatStackFrame(System.Diagnostics.StackFrame frame)
    {
      if (frame == null) return "";
      var method = frame.GetMethod();
      var fn = System.IO.Path.GetFileName(frame.GetFileName());
      var ln = frame.GetFileLineNumber();
      var tp = method.DeclaringType?.Name ?? "";
      return $"{fn}({ln}): {tp}::{method.Name}";
    }

    private static System.Diagnostics.StackFrame GetLowerStackFrame(System.Diagnostics.StackTrace stackTrace, int strart)
    {
      var sf = stackTrace?.GetFrames();
      // An event without a captured stack trace, or GetFrames returning null, yields no frame.
      if (sf == null) return null;
      for (int i = strart; i < sf.Length; i++)
      {
        var frame = sf[i];
        var mth = frame.GetMethod();
        var typ = mth.DeclaringType;
        // A frame is skipped if its declaring type implements ILogger, derives from LayoutRenderer
        // or is LoggerExtensions, or if its method carries TracingIgnoreStackFrameAttribute; when
        // every frame is skipped, the result is null and the output is empty.
        if (!typeof(ILogger).IsAssignableFrom(typ) && !typeof(NLog.LayoutRenderers.LayoutRenderer).IsAssignableFrom(typ) &&
            !typeof(LoggerExtensions).IsAssignableFrom(typ) && 
            mth.GetCustomAttributes(typeof(Ralsavel.Diagnostics.TracingIgnoreStackFrameAttribute), false).Length == 0)
          return frame;
      }

      return null;
    }
  }
}
