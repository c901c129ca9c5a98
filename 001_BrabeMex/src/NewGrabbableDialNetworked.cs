using Autohand;
using UnityEngine;
using Photon.Pun;

/// <summary>
/// Networked dial whose start angle is set only by the master client and whose first received state
/// is adopted once by every other client.
/// </summary>
public class NewGrabbableDialNetworked : NewGrabbableDial, IPunObservable
{
    private GrabbableNetworkController _grabNetwork;
    
    protected override void OnEnable()
    {
        if (!_grabNetwork)
        {
            _grabNetwork = GetComponent<GrabbableNetworkController>();
        }

        // gets networked held information, so not valid until OnEnable is first called
        base.OnEnable();
    }
    
    /// <summary>
    /// Only the master picks the start angle; other clients take it from the first serialized
    /// update instead.
    /// </summary>
    protected override void SetStartAngle()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            base.SetStartAngle();
        }
    }

    /// <summary>
    /// Falls back to the local grab state when no GrabbableNetworkController is attached, so the
    /// dial still works offline.
    /// </summary>
    public override bool IsGrabbed()
    {
        if (!_grabNetwork)
        {
            return base.IsGrabbed();
        }
        
        return _grabNetwork.IsHeldNetworked;
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        // Write and read order must match exactly: start position, start angles, current angle,
        // local rotation, then whole revolutions.
        if (stream.IsWriting)
        {
            stream.SendNext(_startPos);
            stream.SendNext(_startAngles);
            stream.SendNext(_currentDialAngle);
            stream.SendNext(transform.localRotation);
            stream.SendNext(_revolutions);
        }
        else
        {
            Vector3 startPos = (Vector3) stream.ReceiveNext();
            Vector3 startAngles = (Vector3) stream.ReceiveNext();
            float currentDialAngle = (float) stream.ReceiveNext();
            Quaternion startRotation = (Quaternion) stream.ReceiveNext();
            int revolutions = (int) stream.ReceiveNext();

            // All five values are read before this check so the stream stays aligned even when the
            // update is ignored.
            if (_hasStartAngle)
            {
                return;
            }

            _startPos = startPos;
            _startAngles = startAngles;
            _currentDialAngle = currentDialAngle;
            transform.localRotation = startRotation;
            _revolutions = revolutions;

            CalculateValue();
            // Setting this flag makes every later update a no-op, so only the first state received
            // is adopted.
            _hasStartAngle = true;
        }
    }
}
