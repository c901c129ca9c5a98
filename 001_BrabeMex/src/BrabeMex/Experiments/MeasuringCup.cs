/*
 * A cup that scoops from Crafting-tagged rigidbodies. On trigger contact it copies every matching
 * filter tag onto itself and shows the powder; if anything matched, it also resets the source's
 * crafting receivers. Turning the cup over activates it and empties it. A true_mass value read
 * from a provider during the scoop is reported through the mass key and GetMass.
 */
using UnityEngine;
using BrabeMex.Crafting;
using BrabeMex.Data_Providers;
using BrabeMex.Fluids;
using BrabeMex.Misc;
using BrabeMex.Misc.Tags;
using BrabeMex.Mass;

namespace BrabeMex.Experiments
{
    public class MeasuringCup : Activatable, ICraftingResetReceiver, IDataProvider, IMass
    {
        [Header("Measuring Cup")] 
        [SerializeField]
        private GameObject powder;
        [SerializeField]
        private string[] filter;
        [SerializeField]
        private AudioClip fillSound;
        [SerializeField]
        private AudioClip emptySound;
        private float _mass;

        protected override void Start()
        {
            base.Start();
            Reset();
        }
        
        /// <summary>
        /// Start also calls this, so the cup begins with no tags.
        /// </summary>
        public void Reset()
        {
            Tags.Reset();
        }

        private bool _hasStuff;
        
        private void Update()
        {
            // The dot product is at or below zero once the cup's up axis points sideways or down.
            // For example, a 100° tilt gives about -0.17, so the cup empties.
            if (!_hasStuff || Vector3.Dot(Vector3.up, transform.up) > 0) 
                return;
            
            OnActivate(true);

            _hasStuff = false;
            powder.SetActive(false);
            
            if (emptySound)
                LazySoundSystem.PlaySound(emptySound, "default", gameObject.transform.position);
        }
        
        private void OnTriggerEnter(Collider other)
        {
            Rigidbody rb = other.attachedRigidbody;
            
            if (!rb || !rb.gameObject.CompareTag("Crafting"))
                return;
            
            // A full cup ignores further sources until it is emptied.
            if (_hasStuff)
                return;
            
            GameObject rbGameObject = rb.gameObject;
            Debug.Log("cup consuming from " + rbGameObject.name);
            foreach (string filterTag in filter)
            {
                if (rbGameObject.IsTaggedAs(filterTag))
                {
                    Debug.Log("adding tag to cup: " + filterTag);
                    Tags.AddTag(filterTag);
                    powder.SetActive(true);
                    _hasStuff = true;
                }
            }

            if (fillSound)
                LazySoundSystem.PlaySound(fillSound, "default", gameObject.transform.position);
            
            if (rbGameObject.IsTaggedAs(SpecialTags.PROVIDER))
            {
                foreach (IDataProvider provider in rbGameObject.GetComponents<IDataProvider>())
                {
                    // The provider's value is cast straight to float, so it must be a boxed float.
                    if (provider.GetKey() == "true_mass")
                    {
                        Debug.Log("getting mass");
                        _mass = (float)provider.GetData();
                    }
                }
            }

            if (!_hasStuff)
                return;

            foreach (ICraftingResetReceiver receiver in rbGameObject.GetComponents<ICraftingResetReceiver>())
            {
                // This matches receivers that are not a CraftingStation, and stations that are
                // disabled; an enabled CraftingStation is left as it is.
                if ((receiver as CraftingStation) is not { enabled: true })
                    receiver.Reset();
            }
        }
            
        public string GetKey()
        {
            return "mass";        
        }

        public object GetData()
        {
            return _mass + 5;
        }

        /// <summary>
        /// Unboxes the float that GetData returns.
        /// </summary>
        public float GetMass() => (float)GetData();
    }
}
