/*
 * Telescopes a PTO shaft every LateUpdate. The extension slides along its local y toward the max
 * or min end, depending on how far it is from the target. A dead band around the preferred
 * distance holds it still. The debug fields show the measured distances in the inspector.
 */
using UnityEngine;

namespace ElleNix.PelraTec
{
    public class PtoShaft : MonoBehaviour
    {
        [Header("Extension")]
        [SerializeField] Transform _extension;

        [Header("Target")]
        [SerializeField] Transform _target;
        [SerializeField] Transform _grabPoint;
        [SerializeField] Transform _bearing1;
        [SerializeField] Transform _bearing2;
        [SerializeField] Transform _tractorYoke;
        [SerializeField] Transform _tractorYokePin;
        [SerializeField] Transform _shaftSupport;

        [SerializeField] float _speed = 5;
        [SerializeField] float _threshhold = 0.1f;
        [SerializeField] float _extensionMin = 1f;
        [SerializeField] float _extensionMax = 4f;
        [SerializeField] float _extensionTargetDistance = 0.85f;


        [Header("DEBUG")]
        [SerializeField] float _distanceToGrabPoint;
        [SerializeField] float _extensionDistance;
        [SerializeField] Vector3 _extensionTarget;


        void LateUpdate() 
        {
            _distanceToGrabPoint = Vector3.Distance(_target.position, _grabPoint.position);
            ExtendShaft();
        }

        void ExtendShaft()
        {
            _extensionDistance = Vector3.Distance(_target.position, _extension.position);
            _extensionTarget = _extension.localPosition;

            // With a target distance of 0.85 and a threshold of 0.1, a gap over 0.95 extends
            // toward y 4 and a gap under 0.75 retracts toward y 1. Anything between keeps the
            // current position as the target, so the shaft stops moving.
            if(_extensionDistance > _extensionTargetDistance + _threshhold && _extension.localPosition.y < _extensionMax)
            {
                // A new end target also pulls local x and z toward zero.
                _extensionTarget = new Vector3(0, _extensionMax, 0);
            }

            if(_extensionDistance < _extensionTargetDistance - _threshhold && _extension.localPosition.y > _extensionMin)
            {
                _extensionTarget = new Vector3(0, _extensionMin, 0);
            }
            
            _extension.localPosition = Vector3.Lerp(_extension.localPosition, _extensionTarget, _speed * Time.deltaTime);
        }

    }
}
