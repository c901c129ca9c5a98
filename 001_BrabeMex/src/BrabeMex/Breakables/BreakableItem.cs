/*
 * Raises the static OnBreak event with this item's photon view ID and the hit's impulse when an
 * item that this client owns and that nobody holds strikes something hard enough. Hits on ignored
 * layers are skipped unless ignoreLayerMask is set, and hits with Crafting-tagged colliders are
 * always skipped. The position and rotation taken in Awake are exposed through
 * GetStartTransformValues.
 */
using System;
using Autohand;
using Photon.Pun;
using Unity.XR.CoreUtils;
using UnityEngine;
using Tickable;
using Random = UnityEngine.Random;

// Purpose: To allow damaging/Breaking effects on items when a certain force is applied on collision


namespace BrabeMex.Breakables
{
    public class BreakableItem : MonoBehaviourPun
    {
        [SerializeField]
        private bool ignoreLayerMask;
        
        public string breakType;
        public float breakImpulse;
        public Material liquidMat;
        public bool respawnOnBreak;

        private GrabbableNetworkController _grabbable;
        private TransformWrapper startTransform;

        public static event Action<int, float> OnBreak;
        public TransformWrapper GetStartTransformValues => startTransform;

        private void Awake()
        {
            //waits for object to be enabled when it's fully loaded in
            //course correction to turn off on respawn
            enabled = false;
            
            TryGetComponent(out _grabbable);
            startTransform = new TransformWrapper(transform.position, transform.rotation);
        }

        private void OnCollisionEnter(Collision collision)
        {
            // Only the owner reports the hit, so one collision raises OnBreak once instead of once
            // per client.
            if (!photonView.IsMine)
                return;

            if (!ignoreLayerMask && BreakableManager.IgnoreMask.Contains(collision.collider.gameObject.layer))
                return;

            if (collision.collider.CompareTag("Crafting"))
                return;

            if (_grabbable && _grabbable.IsHeldNetworked)
                return;
            
            float impulse = collision.impulse.magnitude;
            // The comparison is inclusive: with breakImpulse 5, a hit of exactly 5 breaks the
            // item.
            if (impulse >= breakImpulse)
                InvokeOnBreak(impulse);
        }

        /// <summary>
        /// Public, so callers can force a break without passing any of the collision checks above.
        /// </summary>
        public void InvokeOnBreak(float impulse)
        {
            OnBreak?.Invoke(photonView.ViewID, impulse);
        }

        public void SetLiquidMaterial(Material mat)
        {
            liquidMat = mat;
        }
    }
}
