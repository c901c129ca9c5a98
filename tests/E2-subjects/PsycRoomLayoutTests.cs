/*
 * Tests PsycRoomLayoutManager in an offline room where this client is host. Each room entry ties a
 * button to a list of objects. Room 0 starts shown and room 1 hidden, and a click on room 1's
 * button should reverse that.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: the psychology room's layout buttons. The host clicks a room's button and that room's
    // objects are shown, the other room's hidden.
    public class PsycRoomLayoutTests : EngineRun
    {
        [Fact]
        public void HostsClickOnTheSecondRoomButtonShowsTheSecondRoomAndHidesTheFirst()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();

            var rooms = new List<PsycRoomLayoutManager.RoomObjects>();
            var buttons = new Button[2];
            for (int r = 0; r < 2; r++)
            {
                buttons[r] = new GameObject("Room button " + r).AddComponent<Button>();
                var objects = new List<GameObject> { new GameObject("Room " + r + " walls"), new GameObject("Room " + r + " desk") };
                // Only room 0's walls and desk start active.
                objects.ForEach(o => o.SetActive(r == 0));
                rooms.Add(new PsycRoomLayoutManager.RoomObjects { button = buttons[r], objects = objects });
            }
            var go = new GameObject("Room layout");
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = 33;
            go.AddComponent<PsycRoomLayoutManager>().With("rooms", rooms);
            go.SetActive(true);
            EngineLoop.Run(2);

            // The click is sent as a pointer event with no event system, the way a user's click
            // would arrive, rather than by invoking onClick.
            buttons[1].OnPointerClick(new PointerEventData(null));
            EngineLoop.Run(2);
            // Two frames after the click, room 1 is shown and room 0 is hidden.
            Assert.All(rooms[1].objects, o => Assert.True(o.activeSelf));
            Assert.All(rooms[0].objects, o => Assert.False(o.activeSelf));
        }
    }
}
