// Stands in for ExitGames.Client.Photon.EventData and SendOptions: an event as it reaches this machine, and how it was sent.
namespace ExitGames.Client.Photon
{
    public class EventData
    {
        public byte Code;
        public int Sender;
        public object CustomData;
    }

    public struct SendOptions
    {
        public static readonly SendOptions SendReliable = new SendOptions();
    }
}
