/*
 * Tests round-trip rotation and scale through PhotonStream. Writer controls serialize into one
 * writing stream, and its bytes feed a reading stream. Reader controls must read in the same order
 * that the values were written. Each frame, GetRotation and GetScale then approach the network
 * values at the speed each model sets.
 */
using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.P005
{
    public class PhotonTransformViewControlTests : EngineRun
    {
        [Fact]
        public void RotationAndScaleReachTheReaderAndAreApproachedEachFrame()
        {
            var rotationModel = new PhotonTransformViewRotationModel
            {
                SynchronizeEnabled = true,
                InterpolateOption = PhotonTransformViewRotationModel.InterpolateOptions.RotateTowards,
                InterpolateRotateTowardsSpeed = 90f
            };
            var scaleModel = new PhotonTransformViewScaleModel
            {
                SynchronizeEnabled = true,
                InterpolateOption = PhotonTransformViewScaleModel.InterpolateOptions.MoveTowards,
                InterpolateMoveTowardsSpeed = 1f
            };
            var rotationWriter = new PhotonTransformViewRotationControl(rotationModel);
            var rotationReader = new PhotonTransformViewRotationControl(rotationModel);
            var scaleWriter = new PhotonTransformViewScaleControl(scaleModel);
            var scaleReader = new PhotonTransformViewScaleControl(scaleModel);
            // Before anything is read, the network scale is Vector3.one.
            Assert.Equal(Vector3.one, scaleReader.GetNetworkScale());

            var written = new PhotonStream(true, null);
            rotationWriter.OnPhotonSerializeView(Quaternion.Euler(0f, 90f, 0f), written, default);
            scaleWriter.OnPhotonSerializeView(new Vector3(2f, 2f, 2f), written, default);
            // The reads follow the write order, rotation first and then scale, because both values
            // share one buffer.
            var read = new PhotonStream(false, written.ToArray());
            rotationReader.OnPhotonSerializeView(Quaternion.identity, read, default);
            scaleReader.OnPhotonSerializeView(Vector3.one, read, default);

            Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, rotationReader.GetNetworkRotation()), 3);
            // 90 degrees a second moves 1.5 degrees a frame; one unit a second never passes the target.
            Quaternion rotation = Quaternion.identity;
            Vector3 scale = Vector3.one;
            // At 90 degrees a second the rotation arrives after 60 frames and the scale after one
            // second, so 120 frames leave room to show that neither overshoots.
            for (int frame = 0; frame < 120; frame++)
            {
                rotation = rotationReader.GetRotation(rotation);
                scale = scaleReader.GetScale(scale);
                if (frame == 0) Assert.Equal(1.5f, Quaternion.Angle(Quaternion.identity, rotation), 3);
                EngineLoop.Tick();
            }
            Assert.Equal(90f, Quaternion.Angle(Quaternion.identity, rotation), 3);
            // Exact equality shows that MoveTowards stops at the target.
            Assert.Equal(new Vector3(2f, 2f, 2f), scale);

            // With interpolation disabled, GetRotation returns the network rotation whatever
            // current rotation is passed in.
            rotationModel.InterpolateOption = PhotonTransformViewRotationModel.InterpolateOptions.Disabled;
            Assert.Equal(rotationReader.GetNetworkRotation(), rotationReader.GetRotation(Quaternion.identity));
        }
    }
}
