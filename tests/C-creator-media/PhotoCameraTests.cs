/*
 * Registers a photo camera prefab with Photon's DefaultPool and builds a camera menu with its
 * display, timer button and lock and timer labels. It then spawns the camera through
 * PhotonNetwork.Instantiate and connects it to the menu. The test checks that the display shows
 * the camera's preview and that pressing the timer writes exactly one Photo_*.png, and not before
 * the timer has run.
 */
using System.IO;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: the photo camera from the watch's tool menu (PhotoCameraMenu with its camera tool): the menu hands its
    // settings to the camera it connects to, shows the camera's preview, and the timer button takes a photo.
    public class PhotoCameraTests : EngineRun
    {
        [Fact]
        public void AConnectedCameraShowsItsPreviewAndTheTimerTakesAPhoto()
        {
            CreatorRoom.Enter();
            var prefabs = new GameObject("Prefabs");
            // The prefab sits under an inactive parent so it never runs itself, and registering it
            // by name lets PhotonNetwork.Instantiate clone it.
            prefabs.SetActive(false);
            var prefab = new GameObject("Photo Camera");
            prefab.transform.SetParent(prefabs.transform);
            prefab.AddComponent<PhotonView>();
            prefab.AddComponent<SELSABEXToolSpawned>();
            // saveLocal is true so a taken photo ends up as a file under persistentDataPath that
            // the final checks can count.
            prefab.AddComponent<PhotoCamera>()
                .With("renderCamera", CreatorRoom.Part<Camera>(prefab, "Lens"))
                .With("previewRenderer", CreatorRoom.Part<MeshRenderer>(prefab, "Screen"))
                .With("userText", CreatorRoom.Part<TextMeshPro>(prefab, "User"))
                .With("saveLocal", true);
            ((DefaultPool)PhotonNetwork.PrefabPool).RegisterPrefab(prefab.name, prefab);

            var go = new GameObject("Camera menu");
            // The menu stays inactive until all its serialized fields are set.
            go.SetActive(false);
            var display = CreatorRoom.Part<RawImage>(go, "Display");
            var menu = go.AddComponent<PhotoCameraMenu>()
                .With("display", display).With("startTimerButton", CreatorRoom.Part<Button>(go, "Timer"))
                .With("_rollLockText", CreatorRoom.Part<TextMeshProUGUI>(go, "Roll"))
                .With("_pitchLockText", CreatorRoom.Part<TextMeshProUGUI>(go, "Pitch"))
                .With("_timerSetText", CreatorRoom.Part<TextMeshProUGUI>(go, "Time"));
            go.SetActive(true);
            // The duration of 2 is set before connecting. The checks below expect no photo after
            // 60 frames and exactly one after 130.
            menu.OnSetTimerDuration(2);

            var tool = PhotonNetwork.Instantiate(prefab.name, Vector3.zero, Quaternion.identity);
            // Connecting is what gives the display a texture and turns its color white.
            menu.ConnectTool(tool.GetComponent<SELSABEXToolSpawned>());
            Assert.NotNull(display.texture);
            Assert.Equal(Color.white, display.color);

            menu.OnTimerButtonPressed();
            EngineLoop.Run(60);
            Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "Photo_*.png"));
            EngineLoop.Run(70);
            Assert.Single(Directory.GetFiles(Application.persistentDataPath, "Photo_*.png"));
        }
    }
}
