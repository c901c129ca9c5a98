/*
 * Holds the serializable settings for scale synchronization and a controller that applies them.
 * The controller keeps the last network scale: it records it when writing on the owner and stores
 * it when reading elsewhere. GetScale moves a given scale toward that value, stepping by distance,
 * blending by a fraction, or snapping, depending on InterpolateOption.
 */
using System;
using UnityEngine;

namespace Photon.Pun
{
    [Serializable]
    public class PhotonTransformViewScaleModel
    {
        public enum InterpolateOptions
        {
            Disabled,
            MoveTowards,
            Lerp
        }

        public bool SynchronizeEnabled;
        public InterpolateOptions InterpolateOption;
        public float InterpolateLerpSpeed;
        /// <summary>
        /// Units per second used by MoveTowards. The Lerp speed has no initializer and defaults to
        /// 0, which means Lerp leaves the scale unchanged until it is set.
        /// </summary>
        public float InterpolateMoveTowardsSpeed = 1f;
    }

    public class PhotonTransformViewScaleControl
    {
        PhotonTransformViewScaleModel m_Model;
        /// <summary>
        /// Starts at unit scale, so before any data is received GetScale moves toward (1, 1, 1).
        /// </summary>
        Vector3 m_NetworkScale = Vector3.one;

        public PhotonTransformViewScaleControl(PhotonTransformViewScaleModel model)
        {
            m_Model = model;
        }

        public Vector3 GetNetworkScale()
        {
            return this.m_NetworkScale;
        }

        public Vector3 GetScale(Vector3 currentScale)
        {
            switch (m_Model.InterpolateOption)
            {
                case PhotonTransformViewScaleModel.InterpolateOptions.Disabled:
                    break;
                case PhotonTransformViewScaleModel.InterpolateOptions.MoveTowards:
                    // The step is at most speed × deltaTime in distance. With the default speed of
                    // 1 and a 0.02 s frame, the scale moves at most 0.02 per call.
                    return Vector3.MoveTowards(currentScale, this.m_NetworkScale, m_Model.InterpolateMoveTowardsSpeed * Time.deltaTime);
                case PhotonTransformViewScaleModel.InterpolateOptions.Lerp:
                    // Vector3.Lerp clamps its factor. A speed of 5 with a 0.02 s frame covers 10%
                    // of the remaining difference each call.
                    return Vector3.Lerp(currentScale, this.m_NetworkScale, m_Model.InterpolateLerpSpeed * Time.deltaTime);
            }
            // Disabled, or any value not handled above, returns the network scale directly with no
            // smoothing.
            return this.m_NetworkScale;
        }

        public void OnPhotonSerializeView(Vector3 currentScale, PhotonStream stream, PhotonMessageInfo info)
        {
            // Both sides must agree on this flag, because a disabled side neither writes nor reads
            // a value.
            if (!m_Model.SynchronizeEnabled)
            {
                return;
            }

            if (stream.IsWriting)
            {
                stream.SendNext(currentScale);
                this.m_NetworkScale = currentScale;
            }
            else
            {
                this.m_NetworkScale = (Vector3)stream.ReceiveNext();
            }
        }
    }
}
