/*
 * Opens a lock animation when a place point highlights. It closes the lock on unhighlight only if
 * nothing is placed, so a seated object keeps it open.
 */
using Autohand;
using UnityEngine;

namespace ElleNix.PelraTec
{
    public class LockTarget : MonoBehaviour
    {
        private Animator _animator;
        void Awake()
        {
            _animator = GetComponent<Animator>();
        }

        public void Highlight(PlacePoint p, Grabbable g)
        {
            SetOpen(true);
        }

        public void UnHighlight(PlacePoint p, Grabbable g)
        {
            if(p.placedObject == null)
                SetOpen(false);
        }


        void SetOpen(bool o)
        {
            // Without an Animator, both opening and closing do nothing.
            if(_animator)
            {
                _animator.SetBool("Open", o);
            }
        }
    }
}
