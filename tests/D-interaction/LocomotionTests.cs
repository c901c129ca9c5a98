using UnityEngine;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: walking on the desktop rig (PlayerMovement_Desktop): keys move the player along the camera's view, shift sprints.
    public class LocomotionTests : EngineRun
    {
        static PlayerMovement_Desktop Player()
        {
            var rig = new GameObject("Desktop rig");
            var camera = new GameObject("Camera");
            camera.transform.SetParent(rig.transform, false);
            camera.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            var avatar = new GameObject("Avatar");
            avatar.transform.SetParent(rig.transform, false);
            var movement = rig.AddComponent<PlayerMovement_Desktop>();
            movement.playerController = rig.AddComponent<CharacterController>();
            movement.cameraTransform = camera.transform;
            movement.playerAvatar = avatar.transform;
            movement.groundCheck = rig.transform;
            return movement;
        }

        [Fact]
        public void ForwardWalksWhereTheCameraLooksAndShiftSprints()
        {
            var player = Player();
            Input.SetAxis("Vertical", 1f);

            EngineLoop.Run(30);
            Assert.Equal(8f * 0.5f, player.transform.position.x, 3);
            Assert.Equal(0f, player.transform.position.z, 3);
            Assert.Equal(90f, player.playerAvatar.localEulerAngles.y, 3);

            Input.SetKey(KeyCode.LeftShift, true);
            EngineLoop.Run(30);
            Assert.Equal(4f + 12f * 0.5f, player.transform.position.x, 3);
        }

        [Fact]
        public void WithMovementOffTheKeysDoNothingButThePlayerStillFalls()
        {
            var player = Player();
            player.DisableMovement();
            Input.SetAxis("Vertical", 1f);

            EngineLoop.Run(30);

            Assert.Equal(0f, player.transform.position.x, 3);
            Assert.True(player.transform.position.y < -1f);
        }
    }
}
