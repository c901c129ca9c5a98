/*
 * Lets a tube pick up dust from a watch glass and later melt it. Once the tube is grabbed from its
 * source, three tries in a row on the same dust capture it. A try on a different dust restarts the
 * count, and three seconds without a try clears it. Melt is called with a temperature and a time
 * step, and starts melting once the temperature reaches the dust's melting point minus
 * plusOrMinus. Update then blends the dust material from a tinted start to sulfur or water over a
 * randomly drawn span.
 */
using System;
using Autohand;
using UnityEngine;
using UnityEngine.Events;
using Random = UnityEngine.Random;
using BrabeMex.Breakables;
using BrabeMex.Fluids;
using BrabeMex.Misc;

namespace BrabeMex.Experiments
{
    public class CapillaryTubes : MonoBehaviour, ISourceGrabbable
    {
        [SerializeField] private Renderer _dustRenderer;
        /// <summary>
        /// Half-width of the melting window: melting starts at the dust's melting point minus this,
        /// and the melt span is drawn from 0 to twice this.
        /// </summary>
        [SerializeField] private float plusOrMinus = 5.3f;
        
        /// <summary>
        /// Name of the dust being tried; a try on a different name restarts the count.
        /// </summary>
        private string _currentDust = "";
        private int _numTries = 0;
        private bool _captured = false;
        private bool _canCapture = false;

        /// <summary>
        /// Seconds since the last try; at 3 or more, the tries and the dust name are cleared.
        /// </summary>
        private float _resetTime = 0f;

        /// <summary>
        /// Negative infinity in _random means no melt span has been drawn yet; Melt draws one, and
        /// Update treats the unset value as nothing to do.
        /// </summary>
        private float _random = Single.NegativeInfinity, _meltTime = 0f, _step = 0f;
        private bool _melting = false, _doneMelting = false;
        
        Material _startingMat, _endingMat, _mat;
        
        public UnityEvent onTryCapture, onCapture;
        private Grabbable _grab;
    
        /// <summary>
        /// Keys are the dust strings the watch glass reports, including the instance suffix; any
        /// other name gives 0, so with the default the melting threshold is -5.3.
        /// </summary>
        private float DustTemp => _currentDust switch
        {
            "Sulfur Dust (Instance)" => 112.8f, //Melting point, not density
            "Benzophenone (Instance)" => 48.5f,
            "Biphenyl (Instance)" => 69.2f,
            "Naphthalene (Instance)" => 80.3f, //Melting point, not density
            _ => 0f
        };

        public Grabbable GrabComponent
        {
            get
            {
                if (!_grab)
                {
                    _grab = GetComponent<Grabbable>();
                }
                
                return _grab;
            }
        }

        private void Update() 
        {
            // The timer advances only while the tube can capture and has not yet done so, and
            // stops once it reaches 3.
            if (_canCapture && !_captured && _resetTime < 3f)
            {
                _resetTime += Time.deltaTime;
            }
            
            if (_resetTime >= 3f) 
            {
                _numTries = 0;
                _currentDust = "";
            }

            // Skips while not melting, after melting is done, or when no span is drawn, since no
            // number is less than negative infinity.
            if (_doneMelting || !_melting || !(_meltTime < _random))
            {
                return;
            }

            // Progress scales with the step passed to Melt; with step 1 and a span of 4, the blend
            // is halfway after 2 seconds.
            _meltTime += Time.deltaTime * _step;
            _mat.Lerp(_startingMat, _endingMat, _meltTime / _random);
            _dustRenderer.material = _mat;
            
            if (!(_meltTime >= _random))
            {
                return;
            }
            
            // Snaps to the exact ending material, and the done flag stops further blending.
            _dustRenderer.material = _endingMat;
            _doneMelting = true;
        }

        private void OnTriggerEnter(Collider other) 
        {
            if (!_canCapture || _captured || !other.gameObject.IsTaggedAs("watch_glass"))
            {
                return;
            }
            
            var watchGlass = other.GetComponent<WatchGlass>();
            if (!watchGlass) {
                return;
            }
            
            var newDust = watchGlass.ContainedDustMat;

            if (!newDust) {
                return;
            }
            
            var name = watchGlass.ContainedDust;

            if (name == "") {
                return;
            }

            // Any valid try restarts the three-second window.
            _resetTime = 0f;
            
            if (name != _currentDust) 
            {
                _numTries = 0;
                _currentDust = name;
            }

            _numTries++;
            // The third try in a row with the same dust captures it.
            if (_numTries == 3) 
            {
                onCapture?.Invoke();
                _captured = true;
                // Melting state is cleared here, so heat applied before capture does not carry
                // over. The start colour comes from the dust on the watch glass, and the end look
                // is sulfur for sulfur dust and water for any other.
                _startingMat = new Material(FluidManager.Instance.genericFluid.GetMaterial()) { color = newDust.color };
                _endingMat = (name == "Sulfur Dust (Instance)")
                    ? FluidManager.Instance.GetFluid("sulfur").GetMaterial()
                    : FluidManager.Instance.GetFluid("water1ml").GetMaterial();
                _mat = new Material(_startingMat);
                _dustRenderer.material = _mat;
                _dustRenderer.gameObject.SetActive(true);
                _random = Single.NegativeInfinity;
                _meltTime = 0;
                _melting = false;
            } 
            else 
            {
                onTryCapture?.Invoke();
            }

        }

        public void OnGrabbedFromSource(NetworkedGrabbableSource source)
        {
            _canCapture = true;
            // Clears any drawn span so the next Melt call draws a new one.
            _random = Single.NegativeInfinity;
            
            if (TryGetComponent<BreakableItem>(out var breakableItem))
            {
                breakableItem.breakImpulse = Single.NegativeInfinity; 
            }
            
        }

        public void Melt(float t, float lastStep)
        {
            if (Mathf.Abs(_step - lastStep) > Mathf.Epsilon)
            {
                _step = lastStep; // isn't steady all the time, lags sometimes
            }
            
            if (!_melting && t >= DustTemp - plusOrMinus)
            {
                // The span is drawn once per capture or grab; cooling below the threshold pauses
                // melting but keeps the span and elapsed time, so reheating continues where it
                // stopped.
                if (float.IsNegativeInfinity(_random))
                {
                    _meltTime = 0;
                    _random = Random.Range(0f, plusOrMinus * 2f);
                }
                _melting = true;
            }

            if (_melting && t < DustTemp - plusOrMinus)
            {
                _melting = false;
            }
        }

    }
}
