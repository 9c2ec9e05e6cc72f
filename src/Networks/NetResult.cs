/*
 * Carries the outcome of a network operation: the protocol it belongs to, a status, and an
 * optional argument that defaults to null. All three stay settable after construction.
 */
namespace Messenger.Networks
{
  public class NetResult
  {
    private Protocol _protocol;
    private NetStatus _status;
    /// <summary>
    /// Typed as object, so receivers cast it to whatever the producer stored.
    /// </summary>
    private object _argument;

    public NetResult(Protocol protocol, NetStatus netStatus, object argument = null)
    {
      _protocol = protocol;
      _status = netStatus;
      _argument = argument;
    }

    public Protocol Command
    {
      get
      {
        return _protocol;
      }

      set
      {
        _protocol = value;
      }
    }

    public NetStatus Status
    {
      get
      {
        return _status;
      }

      set
      {
        _status = value;
      }
    }

    public object Argument
    {
      get
      {
        return _argument;
      }

      set
      {
        _argument = value;
      }
    }
  }
}
