/*
 * Sends the player to a web page on trigger entry. When a collider tagged Player enters, it
 * invokes beforeNavigation and asks the Desktop instance to load the redirect URL. Awake only
 * reports a missing collider or one that is not a trigger.
 */
using BrabeMex.Misc;
using BrabeMex.Misc.Tags;
using UnityEngine;
using UnityEngine.Events;
using Debug = UnityEngine.Debug;

namespace BrabeMex.CreatorToolkit
{
    [RegisterTag(SpecialTags.Player)]
    [RequireComponent(typeof(Collider))]
    [AddComponentMenu(AddComponentMenuCategory.Triggers)]
    public class WebLink : MonoBehaviour
    {
        [SerializeField] private string redirect;
        [SerializeField] private UnityEvent beforeNavigation;
        [SerializeField] private UnityEvent afterNavigation;

        void Awake()
        {
            if (!TryGetComponent<Collider>(out var c))
            {
                Debug.LogError("Collider cannot be found", this);
                return;
            }

            if (!c.isTrigger) Debug.LogWarning("Collider should be a trigger!", this);
        }

        void OnTriggerEnter(Collider other)
        {
            if (!other.gameObject.IsTaggedAs(SpecialTags.Player)) return;
            // Without a Desktop instance nothing happens, and beforeNavigation is not invoked
            // either.
            if (!Desktop.Instance) return;

            beforeNavigation.Invoke();
            Desktop.Instance.LoadURL(redirect);
        }

        void Navigation()
        {
            afterNavigation.Invoke();
        }
    }
}
