/*
 * Tool zone that places a nail when a NailGun is used in it. It fires the gun, shows the placed
 * nail, hides the placeholder, gives the tool back with physics on and disables itself, so it
 * nails only once.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class NailZone : ToolZone
    {
        [SerializeField] private GameObject placedNail;
        [SerializeField] private GameObject placeholderMesh;

        public UnityEvent onNail;

        protected override void OnUse(InputAction.CallbackContext ctx)
        {
            Debug.Log("Try use nail gun");
            // Any tool that is not a NailGun is ignored.
            if (!(tool is NailGun nailGun)) return;
            nailGun.DoNail();

            placedNail.SetActive(true);
            onNail?.Invoke();
            placeholderMesh.SetActive(false);

            tool.rb.isKinematic = false;
            ReturnTool();
            enabled = false;
        }
    }
}
