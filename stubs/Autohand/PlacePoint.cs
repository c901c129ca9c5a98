// Stands in for Autohand's PlacePoint: takes a released grabbable within its radius that it accepts, and lets it go when grabbed.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Autohand
{
    public partial class PlacePoint : MonoBehaviour
    {
        static readonly List<PlacePoint> active = new List<PlacePoint>();
        static PlacePoint() { EngineLoop.EngineReset += () => active.Clear(); }

        public Transform placedOffset;
        public float placeRadius = 0.1f;
        public bool parentOnPlace = true;
        public bool makePlacedKinematic = true;
        public bool heldPlaceOnly;
        public Grabbable startPlaced;
        public Grabbable parentGrabbable;
        public PlacePointNameType nameCompareType = PlacePointNameType.name;
        public string[] placeNames = new string[0];
        public string[] blacklistNames = new string[0];
        public List<Grabbable> onlyAllows = new List<Grabbable>();
        public List<Grabbable> dontAllows = new List<Grabbable>();

        public UnityPlacePointEvent OnPlace = new UnityPlacePointEvent();
        public UnityPlacePointEvent OnRemove = new UnityPlacePointEvent();
        public PlacePointEvent OnPlaceEvent, OnRemoveEvent, OnHighlightEvent, OnStopHighlightEvent;

        public Grabbable placedObject { get; protected set; }
        public Grabbable highlightingObj { get; protected set; }
        protected Coroutine checkRoutine;

        public Grabbable GetPlacedObject() => placedObject;

        protected virtual void Awake()
        {
            if (placedOffset == null) placedOffset = transform;
        }

        protected virtual void OnEnable()
        {
            active.Add(this);
            checkRoutine = StartCoroutine(CheckHighlight());
        }

        protected virtual void Start()
        {
            if (startPlaced != null && placedObject == null) Place(startPlaced);
        }

        protected virtual void OnDisable()
        {
            active.Remove(this);
            if (checkRoutine != null) StopCoroutine(checkRoutine);
            StopHighlight();
            Remove();
        }

        public virtual bool CanPlace(Grabbable placeObj, bool checkRoot = true)
        {
            if (placeObj == null) return false;
            if (checkRoot && placeObj.rootGrabbable != null && placeObj.rootGrabbable != placeObj && CanPlace(placeObj.rootGrabbable, false))
                return true;
            if (placedObject != null) return false;
            if (heldPlaceOnly && placeObj.HeldCount() == 0) return false;
            if (onlyAllows.Count > 0 && !onlyAllows.Contains(placeObj)) return false;
            if (dontAllows.Contains(placeObj)) return false;
            foreach (var name in blacklistNames)
                if (Matches(placeObj, name)) return false;
            if (placeNames.Length == 0) return true;
            foreach (var name in placeNames)
                if (Matches(placeObj, name)) return true;
            return false;
        }

        bool Matches(Grabbable g, string name) =>
            nameCompareType == PlacePointNameType.name ? g.name.Contains(name) : g.CompareTag(name);

        bool InRange(Grabbable g) => Vector3.Distance(g.transform.position, placedOffset.position) <= placeRadius;

        /// <summary>
        /// makePlacedKinematic is not applied here, so the placed object's rigidbody is left as it
        /// was. Autohand makes a placed object kinematic when this is set.
        /// </summary>
        public virtual void Place(Grabbable placeObj)
        {
            if (placeObj == null || placedObject != null) return;
            StopHighlight();
            placeObj.ForceHandsRelease();
            placedObject = placeObj;
            placeObj.SetPlacePoint(this);
            if (parentOnPlace) placeObj.transform.parent = placedOffset;
            placeObj.transform.SetPositionAndRotation(placedOffset.position, placedOffset.rotation);
            OnPlaceEvent?.Invoke(this, placeObj);
            OnPlace?.Invoke(this, placeObj);
            placeObj.OnPlacePointAddEvent?.Invoke(this, placeObj);
        }

        public virtual void Remove(Grabbable placeObj)
        {
            if (placeObj == null || placeObj != placedObject) return;
            placedObject = null;
            if (placeObj.placePoint == this) placeObj.SetPlacePoint(null);
            if (parentOnPlace && placeObj.transform.parent == placedOffset) placeObj.transform.parent = placeObj.originalParent;
            OnRemoveEvent?.Invoke(this, placeObj);
            OnRemove?.Invoke(this, placeObj);
            placeObj.OnPlacePointRemoveEvent?.Invoke(this, placeObj);
        }

        public void Remove() => Remove(placedObject);

        // Highlights the held grabbable it would take if let go now.
        IEnumerator CheckHighlight()
        {
            while (true)
            {
                Grabbable next = null;
                if (placedObject == null)
                    foreach (var g in FindObjectsOfType<Grabbable>())
                        if (g.IsHeld() && InRange(g) && CanPlace(g)) { next = g; break; }
                if (next != highlightingObj)
                {
                    StopHighlight();
                    if (next != null)
                    {
                        highlightingObj = next;
                        OnHighlightEvent?.Invoke(this, next);
                        next.OnPlacePointHighlightEvent?.Invoke(this, next);
                    }
                }
                yield return null;
            }
        }

        void StopHighlight()
        {
            var g = highlightingObj;
            if (g == null) return;
            highlightingObj = null;
            OnStopHighlightEvent?.Invoke(this, g);
            g.OnPlacePointUnhighlightEvent?.Invoke(this, g);
        }

        // The first enabled place point in reach that takes this grabbable.
        internal static PlacePoint ReleaseTarget(Grabbable g)
        {
            foreach (var point in active)
                if (point != null && point.isActiveAndEnabled && point.InRange(g) && point.CanPlace(g))
                    return point;
            return null;
        }
    }
}
