// Stands in for Photon.Pun.PunRPC and RpcTarget: marks a method that PhotonView.RPC may call, and names who an RPC reaches.
using System;

namespace Photon.Pun
{
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }
}
