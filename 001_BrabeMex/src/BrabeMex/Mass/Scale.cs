/*
 * Weighs rigidbodies inside its trigger and displays the total minus a tare. Trigger events track
 * non-trigger colliders and the bodies they belong to, and a body is dropped only when none of its
 * colliders remain. Update re-sums the masses every frame and redraws only when the sum changes or
 * a tare is pending. A pending tare stores the current total as the new zero. Objects tagged
 * "ignore_mass", on either the collider or its body, are skipped.
 */
using System;
using System.Collections.Generic;
using BrabeMex.Misc;
using UnityEngine;

namespace BrabeMex.Mass
{
    public class Scale : MonoBehaviour
    {
        [SerializeField] private TMPro.TextMeshPro display;
        [SerializeField] private bool precise;

        [SerializeField] private string suffix = " u";

        /// <summary>
        /// Holds one entry per rigidbody object, so a body touching through several colliders is
        /// weighed once.
        /// </summary>
        private readonly HashSet<GameObject> _massList = new();

        /// <summary>
        /// Tracked per collider, so a body leaving through one collider stays weighed while another
        /// of its colliders is still inside.
        /// </summary>
        private readonly HashSet<Collider> _colliders = new();

        private float _totalMass;

        private float _tare;

        private bool _tareButtonPressed;

        private void Start()
        {
            UpdateDisplay();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (other.isTrigger) return;
            if (!other.attachedRigidbody) return;
            var massRef = other.GetComponentInParent<IMass>();
            if (massRef == null) return;
            if (other.gameObject.IsTaggedAs("ignore_mass") || other.attachedRigidbody.gameObject.IsTaggedAs("ignore_mass")) return;

            _colliders.Add(other);
            _massList.Add(other.attachedRigidbody.gameObject);

            LabReport.Instance.AddWithTimeStamp($"Place object with mass of {massRef.GetMass()} onto scale");
        }

        private void OnTriggerExit(Collider other)
        {
            if (other.isTrigger) return;
            if (!other.attachedRigidbody) return;

            var massRef = other.GetComponentInParent<IMass>();
            if (massRef == null) return;
            if (other.gameObject.IsTaggedAs("ignore_mass") || other.attachedRigidbody.gameObject.IsTaggedAs("ignore_mass")) return;
            _colliders.Remove(other);
            // Destroyed colliders are purged here so the set does not keep them.
            _colliders.RemoveWhere(c => !c);
            if (HasColliderOf(other.attachedRigidbody.gameObject)) return;
            _massList.Remove(other.attachedRigidbody.gameObject);

            LabReport.Instance.AddWithTimeStamp($"Removed object with mass of {massRef.GetMass()} from scale");
        }

        private bool HasColliderOf(GameObject body)
        {
            foreach (var c in _colliders)
                if (c && c.attachedRigidbody && c.attachedRigidbody.gameObject == body) return true;
            return false;
        }

        private void Update()
        {
            var oldVal = _totalMass;
            var originalCount = _massList.Count;
            // The total is rebuilt from zero each frame, so mass changes on objects already on the
            // scale show up.
            SetMass(0);

            foreach (var o in _massList)
            {
                if (!o)
                {
                    Debug.Log("An object must have broken on the scale");
                    _massList.Remove(o);
                    // Breaking is required because the set cannot be changed while it is being
                    // enumerated. The count then differs, so this frame's partial sum is not
                    // displayed.
                    break;
                }
                
                // The result includes the object itself and its parents, so a body of mass 2 under
                // a parent of mass 3 adds 5.
                var masses = o.GetComponentsInParent<IMass>();
                if (masses == null) return;
                foreach (var i in masses) AddMass(i.GetMass());
            }

            // && binds tighter than ||, so this returns when the count changed, or when the total
            // is unchanged and no tare is pending.
            if (originalCount != _massList.Count || Math.Abs(oldVal - _totalMass) < Mathf.Epsilon && !_tareButtonPressed) return;

            if (_tareButtonPressed)
            {
                _tareButtonPressed = false;
                // The tare takes the whole current total, so the display reads zero right after.
                _tare = _totalMass;
                LabReport.Instance.AddWithTimeStamp("Set scale's tare to " + _tare);
            }
            
            UpdateDisplay();
        }

        public void TareButton()
        {
            _tareButtonPressed = true;
        }

        private void AddMass(float toAdd) => _totalMass += toAdd;
        private void SetMass(float toSet) => _totalMass = toSet;

        private void UpdateDisplay()
        {
            // The precise mode shows four decimals, and otherwise the truncated decimal string is
            // used.
            display.text = (precise ? (_totalMass - _tare).ToString("F4") : (_totalMass - _tare).GetTruncatedDecimalString()) + suffix;
        }
    }
}
