/*
 * Tests the two ways the player is moved to a chosen place: TeleportPlayer's manual teleports to a
 * transform, and SpawnPlayer's respawn on the scene's VXRLPlayerSpawnPoint. Each test creates an
 * AutoHandPlayer and the moving component, runs one frame so their start-up has happened, and then
 * checks the player's position and yaw.
 */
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

            // The point faces yaw 135 and pitch 20, yet the plain teleport copies only the
            // position and leaves the player at yaw 0.
            teleport.ManualTeleportVRBooster(point);
            Assert.Equal(point.position, player.transform.position);
            Assert.Equal(0f, player.transform.eulerAngles.y, 3);

            point.position = new Vector3(-1f, 0f, 3f);
            teleport.ManualTeleportWithRotationVRBooster(point);
            Assert.Equal(point.position, player.transform.position);
            Assert.Equal(135f, player.transform.eulerAngles.y, 3);
            // The rotation variant takes the yaw of 135 but drops the point's 20-degree pitch.
            Assert.Equal(0f, player.transform.eulerAngles.x, 3);
        }

        // Job: respawn (SpawnPlayer): after the delay the player stands on the scene's spawn point, facing its way;
        // a fixed transform spawns the player at once.
        [Fact]
        public void ThePlayerSpawnsOnTheSpawnPointAfterTheDelayOrAtOnceOnAGivenTransform()
        {
            var player = new GameObject("Player").AddComponent<AutoHandPlayer>();
            var spawnPoint = new GameObject("Spawn point").AddComponent<BrabeMex.VXRLPlayerSpawnPoint>();
            spawnPoint.transform.position = new Vector3(2f, 0f, 7f);
            spawnPoint.transform.rotation = Quaternion.Euler(0f, 270f, 0f);
            var spawner = new GameObject("Respawn").AddComponent<SpawnPlayer>();
            EngineLoop.Run(1);

            spawner.SpawnWithDelay(0.5f);
            // Twenty frames are still short of the 0.5 second delay and the player has not moved;
            // fifteen more are past it.
            EngineLoop.Run(20);
            Assert.Equal(Vector3.zero, player.transform.position);
            EngineLoop.Run(15);
            Assert.Equal(spawnPoint.transform.position, player.transform.position);
            Assert.Equal(270f, player.transform.eulerAngles.y, 3);

            var seat = new GameObject("Seat").transform;
            seat.position = new Vector3(-3f, 0f, 1f);
            spawner.Labs = true;
            // No frames run after this call, so the fixed-transform spawn must move the player at
            // once.
            spawner.SpawnWithDelayFixedTransform(seat);
            Assert.Equal(seat.position, player.transform.position);
        }
    }
}
