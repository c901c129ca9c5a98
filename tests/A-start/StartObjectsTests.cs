/*
 * Runs three checks on start-scene objects. First, an Initializer calls Init on IInit components
 * in its scene even when their object is inactive. Second, an XR_Detector on the test platform
 * finishes setup while reporting unknown families and no running XR. Third, LabsDontDestroyOnLoad
 * keeps the first instance across a scene load, moved to the root at the origin, while the second
 * copy and the first's former parent are destroyed.
 */
using BrabeMex.Startup;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Program.Tests.AStart
{
    // The starting scene's own objects: the Initializer and the persistent object's root.
    public class StartObjectsTests : EngineRun
    {
        /// <summary>
        /// Counts its Init calls, so the test can tell that Init ran exactly once.
        /// </summary>
        class CountsInit : MonoBehaviour, IInit
        {
            public int Inits;
            public void Init() { Inits++; }
        }

        [Fact]
        public void InitializerInitialisesTheScenesInitItemsEvenWhenInactive()
        {
            var root = new GameObject("Root");
            var hidden = new GameObject("Hidden");
            hidden.transform.SetParent(root.transform);
            hidden.SetActive(false);
            CountsInit item = hidden.AddComponent<CountsInit>();

            // Init must already have run when AddComponent returns, since the count is read with
            // no frame run in between.
            new GameObject("Initializer").AddComponent<Initializer>();

            Assert.Equal(1, item.Inits);
        }

        [Fact]
        public void OnAPlatformItDoesNotKnowTheXRDetectorReportsUnknownAndStillCompletesItsSetup()
        {
            var detector = new GameObject("XR").AddComponent<XR_Detector>();
            bool unknown = false;
            // The listener is attached before any frame runs, so a report made in the first frame
            // is not missed.
            detector.OnUnknownEnvironmentDetected.AddListener(() => unknown = true);
            EngineLoop.Run(1);

            Assert.True(EngineLoop.RunUntil(() => XR_Detector.IsSetupComplete, 60));

            Assert.True(unknown);
            Assert.Equal(XR_Detector.PlatformFamily.Unknown, detector.CurrentPlatformFamily);
            Assert.Equal(XR_Detector.DeviceFamily.Unknown, detector.CurrentDeviceFamily);
            Assert.False(XR_Detector.IsXRRunning);
        }

        [Fact]
        public void ThePersistentObjectOutlivesSceneLoadsAndAccountsForOneCopy()
        {
            // The static instance is cleared, so the first object added here is the one that is
            // kept.
            LabsDontDestroyOnLoad.Instance = null;
            var parent = new GameObject("Scene parent");
            var first = new GameObject("DDOL");
            first.transform.SetParent(parent.transform);
            first.transform.localPosition = new Vector3(1, 2, 3);
            first.AddComponent<LabsDontDestroyOnLoad>();
            var second = new GameObject("DDOL (copy)");
            second.AddComponent<LabsDontDestroyOnLoad>();
            // One frame lets both components start; the copy is the one expected to be destroyed.
            EngineLoop.Run(1);

            SceneManager.LoadScene("Lobby");
            EngineLoop.Run(2);

            Assert.True(first);
            Assert.Null(first.transform.parent);
            Assert.Equal(Vector3.zero, first.transform.position);
            // False here means destroyed: the copy is gone, and so is the parent scene object once
            // it is left behind by the load.
            Assert.False(second);
            Assert.False(parent);
        }
    }
}
