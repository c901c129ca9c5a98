using Autohand;
using BrabeMex.Startup;
using UnityEngine;
using Xunit;

namespace Program.Tests.DInteraction
{
    // Job: height calibration (PlayerHeightHandler, LocalAvatarController): the floor plane follows the lowest
    // controller down, and the height from it to the head is saved, drops what the hands hold and sizes the avatar.
    public class HeightCalibrationTests : LocalRig
    {
        PlayerHeightHandler handler;

        public HeightCalibrationTests()
        {
            handler = new GameObject("Height settings").AddComponent<PlayerHeightHandler>();
            var menu = new GameObject("Menu");
            menu.SetActive(false);
            menu.AddComponent<VXRLMenu>().With("m_settings", new VXRLMenu.SettingsHolder { PlayerHeightHandler = handler });
            menu.SetActive(true);
            EngineLoop.Run(2);
        }

        [Fact]
        public void ThePlaneFollowsTheLowestControllerDownAndTheHeadAboveItIsSaved()
        {
            var cup = new GameObject("Cup").AddComponent<Grabbable>();
            rightHand.TryGrab(cup);
            head.position = new Vector3(0.2f, 1.6f, 0f);
            left.position = new Vector3(-0.3f, 0.3f, 0.2f);
            right.position = new Vector3(0.3f, 0.1f, 0.2f);

            handler.StartCalibration();
            Assert.True(calibration.activeSelf);
            Assert.Equal(0.1f, plane.position.y, 4);
            right.position = new Vector3(0.3f, 0.08f, 0.2f);
            EngineLoop.Run(1);
            right.position = new Vector3(0.3f, 0.5f, 0.2f);
            EngineLoop.Run(1);
            Assert.Equal(0.08f, plane.position.y, 4);

            avatar.CalculateHeight();
            EngineLoop.Run(2);

            Assert.False(calibration.activeSelf);
            Assert.Equal(1.73f, VXRSettingsManager.Instance.HeightSetting, 4);
            Assert.True(VXRSettingsManager.Instance.HasChangedHeight);
            Assert.False(rightHand.IsHolding());
            Assert.Equal(avatar.HeightSettingToDNAHeight(1.73f), avatar.umaAvatar.GetDNA()["Height"].Value, 4);
        }

        // The height is kept within 1.27 m to 2.29 m, by calibration and by the arrows (1 cm or 1 inch a step).
        [Fact]
        public void HeightsStayWithinTheLimits()
        {
            Assert.Equal(PlayerHeightHandler.TOP_LIMIT, handler.Calibrate(2.6f));
            Assert.Equal(PlayerHeightHandler.BOTTOM_LIMIT, handler.Calibrate(0.9f));

            handler.UpArrow(false);
            Assert.Equal(PlayerHeightHandler.BOTTOM_LIMIT + 0.0254f, VXRSettingsManager.Instance.HeightSetting, 4);
            handler.SwitchToCentimeters();
            Assert.Equal(1.3f, VXRSettingsManager.Instance.HeightSetting, 4);
            handler.DownArrow(false);
            handler.DownArrow(false);
            handler.DownArrow(false);
            handler.DownArrow(false);
            Assert.Equal(PlayerHeightHandler.BOTTOM_LIMIT, VXRSettingsManager.Instance.HeightSetting, 4);
        }
        // Once the height is known the rig's seated offset is set (BaseAvatarController.UpdateCorrectHeight, run on
        // the settings update): seated, the head is lifted to the user's height; standing, nothing is lifted; in a
        // seat, the body is lowered by half the height.
        [Fact]
        public void TheSeatedOffsetLiftsASeatedUsersHeadToTheirHeight()
        {
            var sit = LocalPlayerManager.GetInstance.gameObject.AddComponent<PlayerSit>();
            LocalPlayerManager.GetInstance.avatarController = avatar;
            avatar.BodyPlaceTarget = new GameObject("Body place").AddComponent<VXRLSitTriggerBodyPlaceTarget>();
            var seated = new GameObject("Seated offset").transform;
            head.SetParent(seated, false);
            head.localPosition = new Vector3(0f, 1.2f, 0f);
            avatar.seatedOffset = seated;
            handler.Calibrate(1.8f);

            avatar.UpdateCorrectHeight();
            EngineLoop.Run(2);
            Assert.Equal(1.8f - 1.2f - 0.26f, seated.localPosition.y, 4);
            Assert.Equal(0f, avatar.autoHandPlayer.heightOffset);

            var chair = new GameObject("Chair");
            chair.SetActive(false);
            sit.CurrentSeat = chair.AddComponent<VXRLSitTrigger>();
            VXRSettingsManager.Instance.SeatedSetting = false;
            avatar.UpdateCorrectHeight();
            EngineLoop.Run(2);
            Assert.Equal(0f, seated.localPosition.y, 4);
            Assert.Equal(-1f, avatar.autoHandPlayer.heightOffset);

            VXRSettingsManager.Instance.SeatedSetting = true;
            avatar.UpdateCorrectHeight();
            EngineLoop.Run(2);
            Assert.Equal(-0.9f, avatar.autoHandPlayer.heightOffset, 4);
        }
    }
}
