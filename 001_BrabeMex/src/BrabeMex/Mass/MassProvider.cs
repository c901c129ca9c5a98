/*
 * Reports a mass equal to its serialized value plus a child mass set by ChildMassProvider, or zero
 * while toggled off. Toggle also adds or removes the "ignore_mass" tag when a Tags component is
 * present, and Scale checks that tag on entry and exit.
 */
using BrabeMex.Data_Providers;
using BrabeMex.Misc.Tags;
using UnityEngine;

namespace BrabeMex.Mass
{
    public class MassProvider : FloatProvider, IMass
    {
        [HideInInspector] public float OGVal, childMasses;

        /// <summary>
        /// Stays false until Start runs, so GetMass returns 0 before then. Start also records the
        /// starting value in OGVal.
        /// </summary>
        private bool _massEnabled;

        private void Start()
        {
            OGVal = value;
            _massEnabled = true;
        }

        public float GetMass() => _massEnabled ? value + childMasses : 0;

        public void ChangeMass(float newMass)
        {
            value = newMass;
        }

        public void ChangeChildMasses(float newMasses)
        {
            childMasses = newMasses;
        }

        public void Toggle()
        {
            _massEnabled = !_massEnabled;

            if (!TryGetComponent(out Tags tags))
                return;

            if (_massEnabled) tags.RemoveTag("ignore_mass");
            else tags.AddTag("ignore_mass");
        }
    }
}
