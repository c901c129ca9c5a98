/*
 * Nail gun tool. Using it raises onPressed after the base Tool handling. DoNail, which NailZone
 * calls when it places a nail, raises onNail.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class NailGun : Tool
    {
        public UnityEvent onNail;
        public UnityEvent onPressed;
        protected override void Use(InputAction.CallbackContext ctx)
        {
            base.Use(ctx);
            onPressed?.Invoke();
        }

        public void DoNail()
        {
            onNail?.Invoke();
        }
    }
}
