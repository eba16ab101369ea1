using System;

namespace Ralsavel.Diagnostics
{
    /// <summary>
    /// Marks a logging or tracing wrapper, so that a stack renderer skips its frame and names the
    /// real caller.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, Inherited = false)]
    public sealed class TracingIgnoreStackFrameAttribute : Attribute
    {
    }
}
