// Stands in for Photon.Pun.PhotonTransformViewRotationModel (PUN classic): the rotation settings that 005's PhotonTransformViewRotationControl reads.
using System;

namespace Photon.Pun
{
    [Serializable]
    public class PhotonTransformViewRotationModel
    {
        public enum InterpolateOptions { Disabled, RotateTowards, Lerp }

        public bool SynchronizeEnabled;
        public InterpolateOptions InterpolateOption;
        public float InterpolateRotateTowardsSpeed;
        public float InterpolateLerpSpeed;
    }
}
