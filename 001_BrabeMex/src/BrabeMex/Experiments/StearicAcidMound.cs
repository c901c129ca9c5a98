/*
 * Shows a stearic acid mound whose height follows a countdown. Each AddDrop restarts the countdown
 * from a time remapped from the drop count onto timeBounds. Update shrinks the local Y scale from
 * maxScale toward zero as the time runs out, then hides the object. Photon serialization copies
 * the active state, the countdown values and the drop count to other clients.
 */
using System;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Misc;

namespace BrabeMex.Experiments
{
    public class StearicAcidMound : MonoBehaviour, IPunObservable
    {
        private int _drops = 0;
        [SerializeField] private int maxDrops;
        [SerializeField] private Vector2 timeBounds;
        [SerializeField] private float maxScale;

        private float _moundTime = 0;
        private float _currentMax = 0;

        public void AddDrop()
        {
            // The count stops at maxDrops, but later calls still restart the countdown and add a
            // report line.
            if (_drops < maxDrops)
            {
                _drops++;
            }
            _moundTime = Misc.FloatExtensions.Remap(_drops, 1, maxDrops, timeBounds[0], timeBounds[1]);

            // Storing the start time lets Update remap the remaining time onto the scale, so the
            // mound jumps back to full height on every drop.
            _currentMax = _moundTime;
            
            LabReport.Instance.AddWithTimeStamp($"{_drops} drops of stearic acid");
        }
        private void Update()
        {
            // Once the countdown is at or above timeBounds[1], the mound is pinned at maxScale and
            // never counts down.
            if (_moundTime >= timeBounds[1])
            {
                if (Math.Abs(transform.localScale.y - maxScale) > Mathf.Epsilon)
                {
                    transform.localScale = new Vector3(0.4f, maxScale, 0.4f);
                }
                return;
            }

            if (_moundTime > 0)
            {
                var t = Misc.FloatExtensions.Remap(_moundTime, 0, _currentMax, 0, maxScale);
                transform.localScale = new Vector3(0.4f, t, 0.4f);
                _moundTime -= Time.deltaTime;
            }
            else
            {
                // Before any drop _moundTime is 0, so the first Update hides the object, and
                // nothing in this class shows it again.
                gameObject.SetActive(false);
            }
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(gameObject.activeSelf);
                stream.SendNext(_currentMax);
                stream.SendNext(_moundTime);
                stream.SendNext(_drops);
            }
            else if (stream.IsReading)
            {
                var activeSelf = (bool)stream.ReceiveNext();
                if (activeSelf != gameObject.activeSelf)
                {
                    gameObject.SetActive(activeSelf);
                }
                _currentMax = (float)stream.ReceiveNext();
                _moundTime = (float)stream.ReceiveNext();
                _drops = (int)stream.ReceiveNext();
            }
        }
    }
}
