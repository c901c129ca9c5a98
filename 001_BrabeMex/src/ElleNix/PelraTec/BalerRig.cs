/*
 * Drives a baler Animator and fires two one-shot events. Each frame the animator's JackPosition
 * float eases toward the target set by SetJack. SetPin sets the PinInserted bool directly. ptoIn
 * fires once, when the pto transform first reaches a local y of 4 or more. fullComplete fires
 * once, when all four place points hold an object. The two bool flags keep either event from
 * firing again.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

namespace ElleNix.PelraTec
{
    public class BalerRig : MonoBehaviour
    {
        [SerializeField] Transform pto;
        [SerializeField] PlacePoint p1;
        [SerializeField] PlacePoint p2;
        [SerializeField] PlacePoint p3;
        [SerializeField] PlacePoint p4;

        [SerializeField] float _jackSpeed = 0.5f;
        [SerializeField] float _jackTarget = 0.15f;
        bool ptoInBool = false;
        bool fullCompleteBool = false;

        public UnityEvent ptoIn;
        public UnityEvent fullComplete;
        Animator _animator;

        void Awake()
        {
            _animator = GetComponent<Animator>();
        }


        void Start()
        {
            _animator.SetFloat("JackPosition", _jackTarget);
        }

        public void SetJack(float pos)
        {
            _jackTarget = pos;
        }

        public void SetPin(bool pinState)
        {
            _animator.SetBool("PinInserted", pinState);
        }

        void Update()
        {
            float currJack = _animator.GetFloat("JackPosition");
            // Lerp with factor _jackSpeed * deltaTime covers a fixed fraction of the remaining gap
            // each frame. At 0.5 and 60 fps that is about 0.83%, so the jack slows as it nears the
            // target and never quite reaches it.
            _animator.SetFloat("JackPosition", Mathf.Lerp(currJack, _jackTarget, _jackSpeed * Time.deltaTime));

            if(!ptoInBool)
                if(pto.localPosition.y >= 4) 
                {
                    ptoInBool = true;
                    ptoIn?.Invoke();
                }

            if(!fullCompleteBool)
                if(p1.placedObject && p2.placedObject && p3.placedObject && p4.placedObject) 
                {
                    fullCompleteBool = true;
                    fullComplete?.Invoke();
                }

        }
    }
}
