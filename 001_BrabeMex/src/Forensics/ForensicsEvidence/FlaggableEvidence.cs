/*
 * Evidence that is flagged by placing a marker on its networked place point. When OnPlace reports
 * a placement, the placed object is snapped to placeOffset's position and rotation and
 * OnFlagEvidence is raised with this evidence. The local-only placement event writes a timestamped
 * lab report entry.
 */
using Autohand;
using UnityEngine;

namespace Forensics.ForensicsEvidence
{
    public class FlaggableEvidence : ForensicEvidence
    {
        [SerializeField] private PlacePointNetworked placePointNetworked;
        [SerializeField] private Transform placeOffset;

        public delegate void FlagEvidenceDelegate(FlaggableEvidence flagEvidence);

        public FlagEvidenceDelegate OnFlagEvidence;

        private void Start()
        {
            placePointNetworked.OnPlace.AddListener(PlaceMarker);
            placePointNetworked.OnPlaceLocal.AddListener(SendLabReport);
        }

        public void PlaceMarker(PlacePoint placePoint, Grabbable grabbable)
        {
            grabbable.transform.position = placeOffset.position;
            grabbable.transform.rotation = placeOffset.rotation;

            OnFlagEvidence(this);
        }

        private void SendLabReport()
        {
            LabReport.Instance.AddWithTimeStamp("Player Flagged Evidence: " + gameObject.name);
        }
    }
}
