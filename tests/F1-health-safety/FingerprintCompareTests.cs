/*
 * Builds the fingerprint compare app in an offline Photon room and drives it as a trainee would.
 * The photo manager gets two photos, and the app's private fields are wired to child UI objects
 * while its GameObject is still inactive. It is activated only then, so its startup code sees
 * every reference. The test then pages past both ends and clicks a database entry, waiting across
 * frames for the selection to show.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The lab computer's fingerprint compare app: the trainee pages through the scene photos
    // (the counter stops at the first and last), then picks a suspect from the database, whose
    // print is shown for comparison on every machine.
    public class FingerprintCompareTests : HealthSafetyRun
    {
        [Fact]
        public void PagingStopsAtTheEndsAndAPickedSuspectsPrintIsShown()
        {
            // Offline mode lets CreateRoom join a local room without a server, and the wait is
            // bounded so a room that never opens fails instead of hanging.
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("F1");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            // Each PhotonView here gets its own fixed ViewID, so no two views in the scene share
            // one.
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>().ViewID = 900;
            telegrams.AddComponent<TelegramSystem.Telegram>();

            var photos = new GameObject("Photos").AddComponent<ForensicsPhotosManager>();
            // One frame lets the photo manager start up before photos are added to it.
            EngineLoop.Run(1);
            photos.AddPhotoToCollection(new Texture2D(4, 4), "10:00");
            photos.AddPhotoToCollection(new Texture2D(4, 4), "10:05");

            var go = Inactive("Fingerprint Compare App");
            go.AddComponent<PhotonView>().ViewID = 901;
            var app = go.AddComponent<FingerprintCompareApp>();
            Set(app, "photoManager", photos);
            Set(app, "pictureSelectPage", Child<Transform>(go, "Picture Select").gameObject);
            var image = Child<Image>(go, "Photo");
            Set(app, "pictureSelectDisplayImage", image);
            var next = Child<Button>(go, "Next");
            var previous = Child<Button>(go, "Previous");
            Set(app, "pictureSelectIncrementPhotoButton", next);
            Set(app, "pictureSelectDecrementPhotoButton", previous);
            Set(app, "pictureSelectBackButton", Child<Button>(go, "Back"));
            var time = Child<TextMeshProUGUI>(go, "Time");
            var detective = Child<TextMeshProUGUI>(go, "Detective");
            var counter = Child<TextMeshProUGUI>(go, "Counter");
            Set(app, "pictureSelectTimeText", time);
            Set(app, "pictureSelectDetectiveNameText", detective);
            Set(app, "pictureSelectPhotoIndexText", counter);
            var comparePage = Child<Transform>(go, "Compare Page").gameObject;
            Set(app, "fingerprintComparePage", comparePage);
            var print = Child<MeshFilter>(go, "Suspect Print");
            Set(app, "suspectFingerprintMeshFilter", print);
            var before = Child<Transform>(go, "Before Selection").gameObject;
            var after = Child<Transform>(go, "After Selection").gameObject;
            // The after-selection container starts hidden, so the final checks show that picking a
            // suspect swaps it in for the before container.
            after.SetActive(false);
            Set(app, "beforeFingerprintSelectionContainer", before);
            Set(app, "afterFingerprintSelectionContainer", after);

            var entryGo = new GameObject("Suspect Entry");
            // The entry sits under the compare page with its own view and button, and its mesh is
            // the one the app must pass to the suspect print filter.
            entryGo.transform.SetParent(comparePage.transform, false);
            entryGo.AddComponent<PhotonView>().ViewID = 902;
            var entryButton = entryGo.AddComponent<Button>();
            var entry = entryGo.AddComponent<LabComputerDatabaseEntry>();
            entry.fingerprintMesh = new Mesh();
            go.SetActive(true);
            EngineLoop.Run(1);

            app.OpenPage("Det. Reyes");
            Assert.Equal("Det. Reyes", detective.text);
            // The counter is one-based over the photo count, so the first of two photos reads 1/2.
            Assert.Equal("1/2", counter.text);
            Assert.Same(photos.photoSprites[0], image.sprite);

            // Previous on the first photo leaves it there. The first Next reaches the last photo
            // and the second is stopped by the end, so the counter, time and sprite are all the
            // second photo's.
            previous.onClick.Invoke();
            Assert.Equal("1/2", counter.text);
            next.onClick.Invoke();
            next.onClick.Invoke();
            Assert.Equal("2/2", counter.text);
            Assert.Equal("10:05", time.text);
            Assert.Same(photos.photoSprites[1], image.sprite);

            // The click is invoked from inside the engine loop, and the test then polls for up to
            // 30 frames until the after container is active.
            OnLoop(() => entryButton.onClick.Invoke());
            Assert.True(EngineLoop.RunUntil(() => after.activeSelf, 30));
            Assert.False(before.activeSelf);
            Assert.Same(entry.fingerprintMesh, print.sharedMesh);
        }
    }
}
