/*
 * Starts a local StandInServer on port 0 over the test's data folder and points every
 * UnityWebRequest at its base URL. It then checks that a photo sent through ForensicsPhotosManager
 * is stored as a PNG named after the evidence label, and only when an account is signed in. The
 * constructor resets the routes before starting the server. Dispose removes the request override
 * before stopping the server.
 */
using System.IO;
using BrabeMex.Startup;
using ProgramServer;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The crime scene camera's photos, uploaded to the trainee's account (the stand-in labs API
    // keeps them in its data folder).
    public class ScenePhotosTests : HealthSafetyRun
    {
        readonly StandInServer server;

        public ScenePhotosTests()
        {
            RoutesStart.Reset();
            server = StandInServer.Start(0, DataRoot);
            UnityWebRequest.ServerOverride = server.BaseUrl;
        }

        public override void Dispose()
        {
            UnityWebRequest.ServerOverride = null;
            server.Stop();
            base.Dispose();
        }

        /// <summary>
        /// The account and photos components are created first, and one frame lets both start. When
        /// signIn is set, the login is started on the engine loop through Post, and the test waits
        /// up to 3000 steps for its task to complete.
        /// </summary>
        static ForensicsPhotosManager Photos(bool signIn)
        {
            var account = new GameObject("Account").AddComponent<VXRAccount>();
            var photos = new GameObject("Photos").AddComponent<ForensicsPhotosManager>();
            EngineLoop.Run(1);
            if (signIn)
            {
                System.Threading.Tasks.Task<(bool, bool)> login = null;
                EngineLoop.Post(() => login = account.Login("ada@example.org", "pw", "", false));
                Assert.True(EngineLoop.RunUntil(() => login != null && login.IsCompleted, 3000));
                Assert.True(account.IsLoggedIn);
            }
            return photos;
        }

        [Fact]
        public void APhotoIsUploadedToTheSignedInAccount()
        {
            var photos = Photos(true);
            var photo = new Texture2D(8, 8) { name = "shot" };
            photos.StartSendPhotoToNexusCoroutine("Kitchen knife", photo);

            // The upload lands at CrimeScenePhotos/<label>.png under the data folder. Its bytes
            // must equal the texture's own PNG encoding, so the image arrives unchanged.
            string file = Path.Combine(DataRoot, "CrimeScenePhotos", "Kitchen knife.png");
            Assert.True(EngineLoop.RunUntil(() => File.Exists(file), 3000));
            Assert.Equal(photo.EncodeToPNG(), File.ReadAllBytes(file));
        }

        [Fact]
        public void NothingIsSentWhenSignedOut()
        {
            var photos = Photos(false);
            photos.StartSendPhotoToNexusCoroutine("Kitchen knife", new Texture2D(8, 8));
            // After 60 frames the CrimeScenePhotos folder must not exist, which shows that no
            // photo was stored while signed out.
            EngineLoop.Run(60);
            Assert.False(Directory.Exists(Path.Combine(DataRoot, "CrimeScenePhotos")));
        }
    }
}
