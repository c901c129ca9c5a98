/*
 * Checks two keyboards on the frame loop: a networked one whose text arrives by a telegram RPC,
 * and the lobby one whose enter key hands its text on. Each test builds its objects inactive, sets
 * private serialized fields by reflection, then activates them and runs frames before acting. Each
 * ends with an assertion on the field's text.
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
            // Offline mode makes CreateRoom join a local room without a server, and RpcTarget.All
            // then reaches this same client.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("A");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            var system = new GameObject("TelegramSystem");
            system.AddComponent<PhotonView>().ViewID = 1;
            system.AddComponent<TelegramSystem.Telegram>();
            var keyboard = new GameObject("Keyboard");
            // Inactive until its fields are set, so the components' Awake and OnEnable run only
            // after SetActive(true), with inputField and youtubeSearch in place.
            keyboard.SetActive(false);
            keyboard.AddComponent<PhotonView>().ViewID = 5;
            var updater = keyboard.AddComponent<NetworkedInputUpdater>();
            var field = new GameObject("Field").AddComponent<Text>();
            foreach (var (name, value) in new (string, object)[] { ("inputField", field), ("youtubeSearch", keyboard.AddComponent<YouTubeSearch>()) })
                typeof(NetworkedInputUpdater).GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(updater, value);
            keyboard.SetActive(true);
            EngineLoop.Run(2);

            TelegramSystem.PhotonViewExtension.SendTelegram(updater.photonView, "UpdateKeyboardInput", RpcTarget.All, "volcanoes");
            Assert.True(EngineLoop.RunUntil(() => field.text == "volcanoes", 60));
        }

        // The lobby keyboard (LobbyKeyboardManager): enter hands the typed text on, then closes and clears.
        [Fact]
        public void EnterHandsTheTypedTextOnBeforeTheLobbyKeyboardCloses()
        {
            var keyboard = new GameObject("Lobby keyboard");
            // Inactive for the same reason: keys, onEnterButton and the field's textField are set
            // before the manager wakes.
            keyboard.SetActive(false);
            var manager = keyboard.AddComponent<VRKeyboard.Utils.LobbyKeyboardManager>();
            manager.keys = keyboard.transform;
            manager.onEnterButton = new UnityEngine.Events.UnityEvent();
            var field = new GameObject("Field").AddComponent<SELSABEXInputField>();
            typeof(SELSABEXInputField).GetField("textField", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .SetValue(field, new GameObject("Text").AddComponent<TMPro.TextMeshProUGUI>());
            keyboard.SetActive(true);
            EngineLoop.Run(1);

            string entered = null;
            // The listener reads the field as enter fires; "hi" there and "" afterwards show the
            // text is handed on before the field is cleared.
            manager.onEnterButton.AddListener(() => entered = field.text);
            manager.ConnectToInputBox(field);
            manager.GenerateInput("hi", false);
            manager.EnterKey();
            Assert.Equal("hi", entered);
            Assert.Equal("", field.text);
            Assert.False(keyboard.activeSelf);
        }
    }
}
