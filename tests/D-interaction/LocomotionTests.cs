/*
 * Runs the desktop movement component on a bare rig with no ground under it, feeding input through
 * Input.SetAxis and Input.SetKey and stepping frames with EngineLoop.Run. It also plays footsteps
 * through the shared audio-source pool and inspects the pool afterwards.
 */
using UnityEngine;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: walking on the desktop rig (PlayerMovement_Desktop): keys move the player along the camera's view, shift sprints.
    public class LocomotionTests : EngineRun
    {
        /// <summary>
        /// The camera is turned 90 degrees about y, so "forward" for the player means +x. The
        /// ground check is the rig itself, and there is no floor under it.
        /// </summary>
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
            // Thirty frames of forward input are expected to cover 8 × 0.5 along x and nothing
            // along z.
            Assert.Equal(8f * 0.5f, player.transform.position.x, 3);
            Assert.Equal(0f, player.transform.position.z, 3);
            // The avatar model turns to match the camera's 90-degree heading.
            Assert.Equal(90f, player.playerAvatar.localEulerAngles.y, 3);

            Input.SetKey(KeyCode.LeftShift, true);
            EngineLoop.Run(30);
            // Thirty more frames with shift held add 12 × 0.5 to the 4 already walked.
            Assert.Equal(4f + 12f * 0.5f, player.transform.position.x, 3);
        }

        [Fact]
        public void WithMovementOffTheKeysDoNothingButThePlayerStillFalls()
        {
            var player = Player();
            // Movement is turned off before any input arrives.
            player.DisableMovement();
            Input.SetAxis("Vertical", 1f);

            EngineLoop.Run(30);

            Assert.Equal(0f, player.transform.position.x, 3);
            // Gravity still acts on the player with movement off, so with no floor it drops below
            // -1.
            Assert.True(player.transform.position.y < -1f);
        }
        // Job: footsteps (OnFootstep, AudioSourcePoolClip): each step of the walk animation plays one of the step
        // sounds on the shared pool, where the foot is.
        [Fact]
        public void EachStepPlaysAStepSoundWhereTheFootIs()
        {
            var steps = ScriptableObject.CreateInstance<AudioSourcePoolClip>();
            steps.clips = new[] { AudioClip.Create("step", 441, 1, 44100, false) };
            // Every pooled step sound is expected to use a pitch within this range.
            steps.pitchRange = new Vector2(0.9f, 1.1f);
            var feet = new GameObject("Avatar").AddComponent<OnFootstep>();
            feet.clip = steps;
            feet.transform.position = new Vector3(2f, 0f, 1f);

            feet.FootStepLeft();
            // The foot moves between the two steps, so each sound must play at the position the
            // foot had when it stepped.
            feet.transform.position = new Vector3(2.5f, 0f, 1f);
            feet.FootStepRight();

            // The two steps are expected to use two separate sources under the pool, and the
            // second one sits where the second step happened.
            var sources = BrabeMex.Audio.AudioSourcePoolImproved.Instance.GetComponentsInChildren<AudioSource>();
            Assert.Equal(2, sources.Length);
            Assert.All(sources, s => { Assert.True(s.isPlaying); Assert.Same(steps.clips[0], s.clip); Assert.InRange(s.pitch, 0.9f, 1.1f); });
            Assert.Equal(new Vector3(2.5f, 0f, 1f), sources[1].transform.position);
        }
    }
}
