/*
 * Fires enterAction when the first Player-tagged collider enters the trigger and exitAction when
 * the last one leaves. Overlaps are counted, so several player colliders count as one presence.
 */
using UnityEngine;
using UnityEngine.Events;

namespace ElleNix
{
    [RequireComponent(typeof(Collider))]
    public class PlayerEnterTrigger : MonoBehaviour
    {
        public UnityEvent enterAction;
        public UnityEvent exitAction;

        [SerializeField]
        private int _playerIntersections;

        void OnTriggerEnter(Collider other)
        {
            if (!IsPlayer(other))
                return;
                
            // The post-increment compares the old count, so only the step from 0 to 1 fires.
            if(_playerIntersections++ == 0)
                enterAction?.Invoke();
        }

        void OnTriggerExit(Collider other)
        {
            if (!IsPlayer(other))
                return;
            if(--_playerIntersections == 0)
                exitAction?.Invoke();
        }


        bool IsPlayer(Collider other)
        {
            return other.gameObject.tag == "Player";
        }
    }
}     
