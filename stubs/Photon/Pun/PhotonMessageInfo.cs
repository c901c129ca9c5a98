// Stands in for Photon.Pun.PhotonMessageInfo: who sent an RPC, instantiation or serialization, when by the server's clock, and for which view.
using Photon.Realtime;

namespace Photon.Pun
{
    public struct PhotonMessageInfo
    {
        readonly int timeInt;
        public readonly Player Sender;
        public readonly PhotonView photonView;

        internal PhotonMessageInfo(Player player, int timestamp, PhotonView view)
        {
            Sender = player;
            timeInt = timestamp;
            photonView = view;
        }

        public double SentServerTime { get { return (uint)timeInt / 1000d; } }

        public override string ToString() { return string.Format("[PhotonMessageInfo: Sender='{1}' Senttime={0}]", SentServerTime, Sender); }
    }
}
