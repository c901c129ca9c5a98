/*
 * One link in a chain of guide markers along the driving course. An active item passes when the
 * tractor or its trailer enters its trigger. It then turns itself off, raises OnPassThru and
 * activates the next item, so only the front of the chain responds. ResetItem switches every item
 * in the chain back to inactive.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ElleNix.PelraTec
{
    public class SerpantineGuideItem : MonoBehaviour
    {
        public UnityEvent OnStart;
        public UnityEvent OnActive;
        public UnityEvent OnPassThru;

        [SerializeField] SerpantineGuideItem _NextItem;

        /// <summary>
        /// Triggers are ignored while this is false, so only an item that was activated can be
        /// passed.
        /// </summary>
        bool IsActive = false;

        void Start()
        {
            OnStart?.Invoke();
        }

        public void Activate()
        {
            IsActive = true;
            OnActive?.Invoke();
        }

        public void ResetItem()
        {
            IsActive = false;
            OnStart?.Invoke();
            // Recurses down the linked items, so resetting the first item resets the whole chain.
            _NextItem?.ResetItem();
        }

        private void OnTriggerEnter(Collider c)
        {
            if (!IsActive) return;
            // The collider's GameObject must carry a tractor or trailer controller. Child
            // colliders of the vehicle without these components do not count.
            if (c.transform.GetComponent<TractorControl>() == null && c.transform.GetComponent<TractorTrailerControl>() == null) return;

            IsActive = false;
            OnPassThru?.Invoke();

            if (_NextItem)
            {
                _NextItem.Activate();
            }
        }

    }
}
