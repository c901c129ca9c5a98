using Photon.Pun;
using UnityEngine;
using Xunit;

namespace Program.Tests.P005
{
    public class PhotonTransformViewTests : EngineRun
    {
        PhotonTransformView owner, remote;

        // An owner's object and another player's copy of it: the copy's view belongs to actor 2, who is not on this machine.
        void MakeOwnerAndRemoteCopy()
        {
            PhotonRoom.EnterOffline();
            owner = MakeView("Owner", 1);
            owner.photonView.Synchronization = ViewSynchronization.Unreliable;
            remote = MakeView("Remote copy", 2);
            remote.photonView.TransferOwnership(2);
            EngineLoop.Tick();
        }

        static PhotonTransformView MakeView(string name, int viewId)
        {
            var go = new GameObject(name);
            go.AddComponent<PhotonView>().ViewID = viewId;
            return go.AddComponent<PhotonTransformView>();
        }

        // What the owner writes reaches the copy, as another machine would read it; returns the time it was stamped with.
        double Send()
        {
            var written = new PhotonStream(true, null);
            owner.OnPhotonSerializeView(written, default);
            remote.OnPhotonSerializeView(new PhotonStream(false, written.ToArray()), default);
            return (double)written.ToArray()[0];
        }

        [Fact]
        public void RemoteCopyRendersTheOwnersMotionTwoSendIntervalsInThePast()
        {
            MakeOwnerAndRemoteCopy();
            double start = PhotonInterpolationClock.Time;
            for (int frame = 0; frame < 90; frame++)
            {
                // The owner moves at one unit a second on the shared clock and sends at the serialization rate (10 a second).
                owner.transform.position = new Vector3((float)(PhotonInterpolationClock.Time - start), 0f, 0f);
                owner.transform.rotation = Quaternion.Euler(0f, frame, 0f);
                if (frame % 6 == 0) Send();
                EngineLoop.Tick();
            }

            Assert.True(owner.photonView.IsMine);
            Assert.False(remote.photonView.IsMine);
            Assert.Equal(owner.transform.position.x - 0.2f, remote.transform.position.x, 3);
            Assert.Equal(89f - 12f, remote.transform.rotation.eulerAngles.y, 1);
        }

        [Fact]
        public void ChangeOfOwnerDropsTheBufferedSnapshots()
        {
            MakeOwnerAndRemoteCopy();
            Send();
            EngineLoop.Run(6);
            owner.transform.position = new Vector3(1f, 0f, 0f);
            Send();

            remote.photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
            EngineLoop.Tick();
            remote.photonView.TransferOwnership(2);
            EngineLoop.Tick();
            owner.transform.position = new Vector3(5f, 0f, 0f);
            Send();

            // Without the old snapshots, the first one after the change is taken at once.
            Assert.Equal(5f, remote.transform.position.x);
            EngineLoop.Tick();
            Assert.Equal(5f, remote.transform.position.x);
        }

        [Fact]
        public void PauseInTheSnapshotsIsHeldAtTheLastPoseUntilOneIntervalBeforeTheNext()
        {
            MakeOwnerAndRemoteCopy();
            double first = Send();
            EngineLoop.Run(72);
            owner.transform.position = new Vector3(1.2f, 0f, 0f);
            double second = Send();
            Assert.Equal(1.2, second - first, 6);

            // Rendered 0.2 s in the past: 1.0 s after the first snapshot, still at its pose.
            EngineLoop.Tick();
            Assert.Equal(0f, remote.transform.position.x);
            // Half way through the last interval, half way to the new pose.
            EngineLoop.Run(9);
            Assert.Equal(0.6f, remote.transform.position.x, 3);
        }
    }
}
