/*
 * Drives the media tablet in a built-up room where this machine is host and a second player is
 * added by reflection. Room clears the tablet's static state, creates the media player object, one
 * room screen and a tablet whose serialized UI fields get placeholder objects, and only then
 * activates the tablet. The test passes the baton to the guest and replays a cast telegram as if
 * the guest had sent it. It then waits for the image to reach the screen, and finally has the
 * guest leave. Baton and cast state are read through MediaTablet's static members, so ClearStatics
 * must run first or an earlier test's state would carry over.
 */
using System;
using System.IO;
using System.Reflection;
using ExitGames.Client.Photon;
using MediaScreens;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: cast files to the room's screens with presenter hand-off (MediaTablet, MediaTabletPlayer, MediaTabletInit,
    // MediaScreen). This machine is the host; the other presenter is a player whose telegrams arrive here.
    public class MediaTabletTests : EngineRun
    {
        MediaTablet tablet;
        RawImage screen;
        Photon.Realtime.Player guest;

        void Room()
        {
            MediaTablet.ClearStatics();
            CreatorRoom.Enter();
            PhotonNetwork.LocalPlayer.NickName = "Host";
            // Player is created through a non-public constructor with the arguments 2 and false.
            // It is stored under key 2 of the room's player table so the room can find it
            // alongside the host.
            guest = (Photon.Realtime.Player)Activator.CreateInstance(typeof(Photon.Realtime.Player), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { 2, false }, null);
            guest.NickName = "Guest";
            PhotonNetwork.CurrentRoom.Players[2] = guest;

            new GameObject("Media").AddComponent<MediaTabletInit>().gameObject.AddComponent<MediaTabletPlayer>();
            var wall = new GameObject("Room screen");
            screen = wall.AddComponent<RawImage>();
            wall.AddComponent<MediaScreen>().With("display", screen);

            var go = new GameObject("Media tablet");
            // Components added to an inactive object get no Awake or OnEnable until it is
            // activated, so the tablet only starts once its PhotonView owner and UI fields are in
            // place.
            go.SetActive(false);
            var view = go.AddComponent<PhotonView>();
            view.ViewID = 960;
            // The local player owns the tablet's view, which makes this machine the presenter that
            // starts with the baton.
            view.TransferOwnership(PhotonNetwork.LocalPlayer);
            tablet = go.AddComponent<MediaTablet>();
            // The tablet's UI as its prefab holds it; the file grid already lists files, so no fetch starts.
            foreach (var field in typeof(MediaTablet).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                // Only fields marked [SerializeField] that are still null are filled, so anything
                // the tablet set for itself is kept. A GameObject field gets a bare object, a
                // Component field gets a new object carrying that exact type, and fields of any
                // other type stay null.
                if (field.GetCustomAttribute<SerializeField>() == null || field.GetValue(tablet) != null) continue;
                if (field.FieldType == typeof(GameObject)) field.SetValue(tablet, new GameObject(field.Name));
                else if (typeof(Component).IsAssignableFrom(field.FieldType)) field.SetValue(tablet, new GameObject(field.Name).AddComponent(field.FieldType));
            }
            var listing = new GameObject("Player listing");
            listing.SetActive(false);
            CreatorRoom.Part<TextMeshProUGUI>(CreatorRoom.Part<Button>(listing, "Button").gameObject, "Name");
            tablet.With("playerListingPrefab", listing);
            // The grid exists because the reflection loop above filled imageFileGrid. The two
            // buttons under it are what make the grid look already populated.
            var grid = (RectTransform)typeof(MediaTablet).GetField("imageFileGrid", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tablet);
            CreatorRoom.Part<Button>(grid.gameObject, "photo.png");
            CreatorRoom.Part<Button>(grid.gameObject, "notes.png");
            go.SetActive(true);
            // Two frames let the newly activated tablet run its start-up before the test acts on
            // it.
            EngineLoop.Run(2);
        }

        // What a presenter's tablet sends when it casts (CastSetTrue), arriving here.
        static void Cast(string link) =>
            TelegramSystem.Telegram.SendStaticTelegram("cast_media", new RaiseEventOptions { Receivers = ReceiverGroup.All }, link, (int)MediaTablet.MediaType.Image);

        /// <summary>
        /// Writes a real 8x4 PNG under persistentDataPath and returns its file URI, which is the
        /// link a cast carries. The odd size lets the screen check below tell this image from a
        /// default texture.
        /// </summary>
        string Photo()
        {
            string path = Path.Combine(Application.persistentDataPath, "photo.png");
            File.WriteAllBytes(path, new Texture2D(8, 4).EncodeToPNG());
            return new Uri(path).AbsoluteUri;
        }

        [Fact]
        public void TheHostHandsTheBatonOnAndTheGuestsCastShowsOnTheRoomScreen()
        {
            Room();
            Assert.True(MediaTablet.HasBaton);

            // After passing the baton to the guest, HasBaton must be false here and WhoHasBaton
            // must be that same Player object.
            tablet.PassBatonButton(guest);
            EngineLoop.Run(2);
            Assert.False(MediaTablet.HasBaton);
            Assert.Same(guest, MediaTablet.WhoHasBaton);

            string link = Photo();
            Cast(link);
            // Loading the image takes frames, so the test polls for up to 60 frames instead of
            // checking at once.
            Assert.True(EngineLoop.RunUntil(() => MediaTablet.IsCasting, 60));
            Assert.Equal(link, MediaTablet.CastedMediaLink);
            Assert.Equal(new Vector2(8, 4), new Vector2(screen.texture.width, screen.texture.height));

            // The guest leaves: the host takes the baton back and the cast ends.
            tablet.OnPlayerLeftRoom(guest);
            EngineLoop.Run(2);
            Assert.True(MediaTablet.HasBaton);
            Assert.False(MediaTablet.IsCasting);
            Assert.False(screen.enabled);
        }
    }
}
