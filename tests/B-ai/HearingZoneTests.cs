using System.Collections.Generic;
using Autohand;
using BrabeMex.NewAI;
using UnityEngine;
using Xunit;

namespace Program.Tests.B_ai
{
    // An AI avatar's hearing zone: the local player is in it while their body reaches the zone's circle, checked each
    // frame and told on each change; a zone switched off holds nobody.
    public class HearingZoneTests : AiRun
    {
        [Fact]
        public void PlayerIsHeardWhileTheirBodyReachesTheZone()
        {
            var zoneObject = new GameObject("Zone");
            zoneObject.SetActive(false);
            var circle = zoneObject.AddComponent<SphereCollider>();
            circle.radius = 1f;
            zoneObject.transform.localScale = new Vector3(2f, 1f, 2f);
            var zone = zoneObject.AddComponent<AiHearingZone>();
            Set(zone, "zoneCollider", circle);
            var changes = new List<bool>();
            zone.LocalPresenceChanged += changes.Add;
            zoneObject.SetActive(true);

            var player = new GameObject("Player");
            player.AddComponent<CapsuleCollider>();
            player.AddComponent<AutoHandPlayer>();
            player.transform.position = new Vector3(5f, 0f, 0f);
            EngineLoop.Run(2);
            Assert.False(zone.LocalPlayerInside);

            // A circle of radius 1 scaled by 2 reaches 2 from its centre.
            player.transform.position = new Vector3(1.5f, 0f, 0f);
            EngineLoop.Run(2);
            Assert.True(zone.LocalPlayerInside);

            player.transform.position = new Vector3(5f, 0f, 0f);
            EngineLoop.Run(2);
            Assert.False(zone.LocalPlayerInside);
            Assert.Equal(new List<bool> { true, false }, changes);

            player.transform.position = Vector3.zero;
            zone.SetZoneActive(false);
            EngineLoop.Run(2);
            Assert.False(zone.LocalPlayerInside);
            zone.SetZoneActive(true);
            EngineLoop.Run(2);
            Assert.True(zone.LocalPlayerInside);
        }
    }
}
