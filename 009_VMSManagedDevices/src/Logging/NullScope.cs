/*
 * A no-op disposable, shared as one instance, that is returned whenever no scope is opened.
 */
namespace Logging
{
  internal class NullScope : System.IDisposable
  {
    private NullScope()
    {
    }

    public void Dispose()
    {
    }

    public static readonly NullScope Instance = new NullScope();
  }
}
