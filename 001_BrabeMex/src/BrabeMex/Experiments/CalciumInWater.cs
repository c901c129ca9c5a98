/*
 * Runs a ten-second dissolving effect while enabled. The object and the bubble emitter radius
 * shrink in proportion to the time left, and each frame fluid.Replace is called with calcium
 * hydroxide and water. When time runs out it hides the object and stops the bubbles. It then
 * rounds off both fluids and fires onDissolved. Time and active state go over Photon, and a reader
 * that sees the sender finish runs the same ending steps itself.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Fluids;

namespace BrabeMex.Experiments
{
    public class CalciumInWater : MonoBehaviour, IPunObservable
    {
        [SerializeField] private ParticleSystem bubbles;
        [SerializeField] private FluidContainer fluid;
        public UnityEvent onDissolved;
        
        private ParticleSystem.ShapeModule _shapeModule;
        private bool _active = false;
        private Vector3 _startScale;
        private float _startRadius, _time;

        private void OnEnable()
        {
            _shapeModule = bubbles.shape;

            // Start scale and radius are captured on the first enable only, so a later enable
            // restores the original size, not a shrunk one; zero counts as not yet captured.
            if (_startScale == Vector3.zero)
            {
                _startScale = transform.localScale;
            }

            if (_startRadius == 0)
            {
                _startRadius = _shapeModule.radius;
            }
            
            transform.localScale = _startScale;
            _shapeModule.radius = _startRadius;
            
            bubbles.Play();

            // Ten seconds of dissolving; Update divides the time left by 10 to get the shrink
            // factor.
            _time = 10;
            _active = true;
        }

        private void OnDisable()
        {
            _active = false;
            transform.localScale = _startScale;
            _shapeModule.radius = _startRadius;
            _time = 10;
        }

        private void Update()
        {
            if (!_active)
            {
                return;
            }

            _time -= Time.deltaTime;

            if (_time > 0)
            {
                // At 4 seconds left the factor is 0.4, so scale and radius are 40% of their
                // starting values.
                transform.localScale = _startScale * (_time / 10f);
                _shapeModule.radius = _startRadius * (_time / 10f);
                fluid.Replace("calcium_hydroxide", "water1ml", 3f, 10f);
                return;
            }
            
            // Runs once per enable, because _active is cleared below before the next frame.
            transform.localScale = Vector3.zero;
            bubbles.Stop();
            
            fluid.RoundOff("water1ml", 0f);
            fluid.RoundOff("calcium_hydroxide", 0f);
            
            _active = false;
            onDissolved.Invoke();
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            if (stream.IsWriting)
            {
                stream.SendNext(_time);
                stream.SendNext(_active);
            }
            else
            {
                // Time is always taken from the sender, but the ending runs only when the local
                // copy is still active and the sender reports inactive with no time left.
                _time = (float) stream.ReceiveNext();
                var active = (bool)stream.ReceiveNext();
                
                if (active != _active && !active && _time <= 0f)
                {
                    transform.localScale = Vector3.zero;
                    bubbles.Stop();
            
                    fluid.RoundOff("water1ml", 0f);
                    fluid.RoundOff("calcium_hydroxide", 0f);
            
                    _active = false;
                    onDissolved.Invoke();
                }
            }
        }
    }
}
