using Autohand;
using UnityEngine;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: teleport to a point (TeleportPlayer): the player lands on the point, and only the rotation variant turns the player.
    public class TeleportPointTests : EngineRun
    {
        [Fact]
        public void ThePlayerLandsOnThePointAndTurnsOnlyWhenAskedTo()
        {
            var player = new GameObject("Player").AddComponent<AutoHandPlayer>();
            var teleport = new GameObject("Teleport button").AddComponent<TeleportPlayer>();
            var point = new GameObject("Point").transform;
            point.position = new Vector3(4f, 0f, -2f);
            point.rotation = Quaternion.Euler(20f, 135f, 0f);
            EngineLoop.Run(1);

            teleport.ManualTeleportVRBooster(point);
            Assert.Equal(point.position, player.transform.position);
            Assert.Equal(0f, player.transform.eulerAngles.y, 3);

            point.position = new Vector3(-1f, 0f, 3f);
            teleport.ManualTeleportWithRotationVRBooster(point);
            Assert.Equal(point.position, player.transform.position);
            Assert.Equal(135f, player.transform.eulerAngles.y, 3);
            Assert.Equal(0f, player.transform.eulerAngles.x, 3);
        }
    }
}
