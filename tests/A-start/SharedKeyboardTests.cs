/*
 * Enters an offline Photon room and builds a keyboard whose NetworkedInputUpdater gets its private
 * input field and search component by reflection. It then sends an UpdateKeyboardInput telegram to
 * all clients and waits until the field shows the sent text. The TelegramSystem object and its
 * view are created before any telegram is sent.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.AStart
{
    // Job: the shared keyboard's text is the same on every client (NetworkedInputUpdater).
    public class SharedKeyboardTests : EngineRun
    {
        [Fact]
        public void TheTextSentFromAClientIsTypedIntoThisClientsField()
        {
            // Offline mode lets a room be created without a server connection.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("A");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            var system = new GameObject("TelegramSystem");
            system.AddComponent<PhotonView>().ViewID = 1;
            system.AddComponent<TelegramSystem.Telegram>();
            var keyboard = new GameObject("Keyboard");
            // The keyboard stays inactive until both private fields are set, so the updater starts
            // with them.
            keyboard.SetActive(false);
            keyboard.AddComponent<PhotonView>().ViewID = 5;
            var updater = keyboard.AddComponent<NetworkedInputUpdater>();
            var field = new GameObject("Field").AddComponent<Text>();
            // The fields are private instance fields, so NonPublic | Instance is needed; if a name
            // did not match, GetField would return null and SetValue would throw.
            foreach (var (name, value) in new (string, object)[] { ("inputField", field), ("youtubeSearch", keyboard.AddComponent<YouTubeSearch>()) })
                typeof(NetworkedInputUpdater).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(updater, value);
            keyboard.SetActive(true);
            EngineLoop.Run(2);

            TelegramSystem.PhotonViewExtension.SendTelegram(updater.photonView, "UpdateKeyboardInput", RpcTarget.All, "volcanoes");
            Assert.True(EngineLoop.RunUntil(() => field.text == "volcanoes", 60));
        }
    }
}
