namespace Pelvotia
{
    /// <summary>
    /// The socket type of flow sockets: they carry no value, only the signal to run, so a flow
    /// socket can be wired only to another flow socket.
    /// </summary>
    public interface IFlow
    {
    }
}
