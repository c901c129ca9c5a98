/*
 * While enabled, reports an extra mass to the nearest MassProvider on this object or its parents,
 * and sets it back to zero when disabled. ChangeChildMasses replaces the stored value rather than
 * adding to it, so when several of these sit under one provider, the last call wins.
 */
using UnityEngine;

namespace BrabeMex.Mass
{
    public class ChildMassProvider : MonoBehaviour
    {
        [SerializeField] protected float childMass;

        private MassProvider _mp;

        protected virtual void OnEnable()
        {
            if (!_mp)
                _mp = GetComponentInParent<MassProvider>();

            if (!_mp)
                return;

            _mp.ChangeChildMasses(childMass);
        }

        protected virtual void OnDisable()
        {
            if (!_mp)
                _mp = GetComponentInParent<MassProvider>();

            if (!_mp)
                return;

            _mp.ChangeChildMasses(0);
        }

        /// <summary>
        /// Does not look up the provider itself, so it has no effect until OnEnable or OnDisable
        /// has found one.
        /// </summary>
        protected void UpdateMass()
        {
            if (!_mp)
                return;

            _mp.ChangeChildMasses(childMass);
        }
    }
}
