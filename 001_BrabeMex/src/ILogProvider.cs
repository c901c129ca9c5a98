/// <summary>
/// Takes a context menu log controller in order to connect a logger.
/// </summary>
public interface ILogProvider 
{
    void ConnectLogger(BrabeMexContextMenuLogController logger);
}
