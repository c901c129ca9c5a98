/*
 * Checks how the watch's photo camera menu drives the camera tool it connects to. Room enters a
 * network room and registers a camera prefab, kept inactive, with Photon's default pool so
 * PhotonNetwork.Instantiate can build copies of it. It also builds the menu, inactive, with its
 * display, timer button and lock texts set by name. The menu's settings, its timer duration and
 * pitch lock, are handed to the camera when it is connected. The timer button's photo is written
 * as a PNG to the persistent data path.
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
        /// <summary>
        /// These fields are filled by Room and read by each test.
        /// </summary>
        GameObject prefab;
        RawImage display;
        PhotoCameraMenu menu;

        // In a room, with the camera tool's prefab and the watch's camera menu.
        void Room()
        {
            CreatorRoom.Enter();
            var prefabs = new GameObject("Prefabs");
            // The prefab's parent stays inactive, so the registered template itself never runs.
            prefabs.SetActive(false);
            prefab = new GameObject("Photo Camera");
            prefab.transform.SetParent(prefabs.transform);
            prefab.AddComponent<PhotonView>();
            prefab.AddComponent<SELSABEXToolSpawned>();
            prefab.AddComponent<PhotoCamera>()
                .With("renderCamera", CreatorRoom.Part<Camera>(prefab, "Lens"))
                .With("previewRenderer", CreatorRoom.Part<MeshRenderer>(prefab, "Screen"))
                .With("userText", CreatorRoom.Part<TextMeshPro>(prefab, "User"))
                .With("saveLocal", true);
            ((DefaultPool)PhotonNetwork.PrefabPool).RegisterPrefab(prefab.name, prefab);

            var go = new GameObject("Camera menu");
            go.SetActive(false);
            display = CreatorRoom.Part<RawImage>(go, "Display");
            menu = go.AddComponent<PhotoCameraMenu>()
                .With("display", display).With("startTimerButton", CreatorRoom.Part<Button>(go, "Timer"))
                .With("_rollLockText", CreatorRoom.Part<TextMeshProUGUI>(go, "Roll"))
                .With("_pitchLockText", CreatorRoom.Part<TextMeshProUGUI>(go, "Pitch"))
                .With("_timerSetText", CreatorRoom.Part<TextMeshProUGUI>(go, "Time"));
            go.SetActive(true);
        }

        [Fact]
        public void AConnectedCameraShowsItsPreviewAndTheTimerTakesAPhoto()
        {
            Room();
            // The timer duration is set before any camera is connected, so connecting has to pass
            // it on.
            menu.OnSetTimerDuration(2);

            var tool = PhotonNetwork.Instantiate(prefab.name, Vector3.zero, Quaternion.identity);
            menu.ConnectTool(tool.GetComponent<SELSABEXToolSpawned>());
            // Connecting shows the camera's preview: the display gets a texture and is tinted
            // plain white.
            Assert.NotNull(display.texture);
            Assert.Equal(Color.white, display.color);

            menu.OnTimerButtonPressed();
            EngineLoop.Run(60);
            // The photo waits for the timer: there is no file after the first 60 steps, but there
            // is one after 70 more.
            Assert.Empty(Directory.GetFiles(Application.persistentDataPath, "Photo_*.png"));
            EngineLoop.Run(70);
            Assert.Single(Directory.GetFiles(Application.persistentDataPath, "Photo_*.png"));
        }

        [Fact]
        public void ACameraTakesTheMenusLocksWhenConnectedAndAgainWhenReconnected()
        {
            Room();
            var tool = PhotonNetwork.Instantiate(prefab.name, Vector3.zero, Quaternion.Euler(10, 90, 20));
            menu.ConnectTool(tool.GetComponent<SELSABEXToolSpawned>());
            // Connecting with no lock set keeps the tool's roll of 20°.
            Assert.Equal(20f, tool.transform.localEulerAngles.z, 2);

            menu.TogglePitchLock();
            // The pitch lock is toggled after the first connection, so a second ConnectTool is
            // needed to hand the camera the new lock.
            menu.ConnectTool(tool.GetComponent<SELSABEXToolSpawned>());
            tool.transform.localRotation = Quaternion.Euler(10, 90, 20);
            tool.GetComponent<PhotoCamera>().OnLetGo();
            // On let-go the locked pitch (x) is zeroed, while the unlocked roll (z) keeps its 20°.
            Assert.Equal(0f, tool.transform.localEulerAngles.x, 2);
            Assert.Equal(20f, tool.transform.localEulerAngles.z, 2);
        }
    }
}
