/*
 * Severity levels from lowest to highest; NLogLogger maps each one to NLog's levels by ordinal.
 */
namespace Logging
{
  public enum LogLevel
  {
    Trace,

    Debug,

    Information,

    Warning,

    Error,

    Critical,

    None
  }
}
