/*
 * Checks that booting with launch parameters creates the splash screen object on layer 30, and
 * that this object later removes itself. Booting without launch parameters creates no splash
 * screen at all.
 */
using GarbeNix;
using UnityEngine;
using Xunit;

namespace Program.Tests.P004
{
    public class SplashScreenTests : PorticoRun
    {
        private const string SplashScreen = "GarbeNix Splash Screen";

        [Fact]
        public void TheSplashScreenShowsFadesAndRemovesItself()
        {
            Launch();
            EngineLoop.Boot(null, typeof(Portico).Assembly);

            var splash = GameObject.Find(SplashScreen);
            Assert.NotNull(splash);
            Assert.Equal(30, splash.layer);

            // Up to 600 frames are allowed for the fade and the removal.
            Assert.True(EngineLoop.RunUntil(() => splash == null, 600));
        }

        [Fact]
        public void WithoutLaunchParametersThereIsNoSplashScreen()
        {
            EngineLoop.Boot(null, typeof(Portico).Assembly);

            Assert.Null(GameObject.Find(SplashScreen));
        }
    }
}
