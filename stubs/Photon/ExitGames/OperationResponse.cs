// Stands in for ExitGames.Client.Photon.OperationResponse: a server's answer to an operation (a web RPC's reply reaches IWebRpcCallback with it).
namespace ExitGames.Client.Photon
{
    public class OperationResponse
    {
        public byte OperationCode;
        public short ReturnCode;
        public string DebugMessage;
    }
}
