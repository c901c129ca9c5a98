using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.P005
{
    // Enters the room on this machine that the Photon stand-in keeps, as the program's start does.
    static class PhotonRoom
    {
        // Online (connected to the stand-in's master), so that the clock also refetches the server time.
        public static void EnterOnline()
        {
            PhotonNetwork.ConnectUsingSettings();
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.IsConnectedAndReady, 10));
            PhotonNetwork.CreateRoom("P005");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
        }

        public static void EnterOffline()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("P005");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
        }
    }
}
