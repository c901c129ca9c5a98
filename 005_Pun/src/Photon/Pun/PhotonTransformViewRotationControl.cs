/*
 * Tracks one networked rotation according to a PhotonTransformViewRotationModel.
 * OnPhotonSerializeView records the rotation it writes on the owner, or stores the rotation it
 * reads on other clients. GetRotation then moves a current rotation toward that stored value using
 * the model's interpolation option and speed.
 */
using UnityEngine;


namespace Photon.Pun
{
    public class PhotonTransformViewRotationControl
    {
        PhotonTransformViewRotationModel m_Model;
        Quaternion m_NetworkRotation;

        public PhotonTransformViewRotationControl(PhotonTransformViewRotationModel model)
        {
            m_Model = model;
        }

        public Quaternion GetNetworkRotation()
        {
            return this.m_NetworkRotation;
        }

        public Quaternion GetRotation(Quaternion currentRotation)
        {
            switch (m_Model.InterpolateOption)
            {
                case PhotonTransformViewRotationModel.InterpolateOptions.Disabled:
                    break;
                case PhotonTransformViewRotationModel.InterpolateOptions.RotateTowards:
                    // The step is a maximum angle in degrees, speed × deltaTime, so a speed of 90
                    // with a 0.02 s frame turns at most 1.8°.
                    return Quaternion.RotateTowards(currentRotation, this.m_NetworkRotation, m_Model.InterpolateRotateTowardsSpeed * Time.deltaTime);
                case PhotonTransformViewRotationModel.InterpolateOptions.Lerp:
                    // Quaternion.Lerp clamps its factor. A speed of 10 with a 0.02 s frame moves
                    // 20% of the remaining rotation each call.
                    return Quaternion.Lerp(currentRotation, this.m_NetworkRotation, m_Model.InterpolateLerpSpeed * Time.deltaTime);
            }
            // Reached for Disabled, or any value not handled above, and snaps straight to the
            // network rotation.
            return this.m_NetworkRotation;
        }

        public void OnPhotonSerializeView(Quaternion currentRotation, PhotonStream stream, PhotonMessageInfo info)
        {
            // When disabled, nothing is written or read, so the peer must have the same setting or
            // the stream order shifts.
            if (!m_Model.SynchronizeEnabled)
            {
                return;
            }

            if (stream.IsWriting)
            {
                stream.SendNext(currentRotation);
                this.m_NetworkRotation = currentRotation;
            }
            else
            {
                this.m_NetworkRotation = (Quaternion)stream.ReceiveNext();
            }
        }
    }
}
