/*
 * A thermometer that shows one of two readings: that of a temperature handler it is held against,
 * or, with no such source, the ambient temperature passed to OnTempChanged. Update moves the
 * mercury toward the goal temperature at step degrees per second. It also switches the printed
 * Celsius and Fahrenheit scale to the band around the current value and sets the mercury height
 * within that band. The display state and the current source's view ID go to other clients, which
 * look up the same handler and show its value.
 */
using System;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Misc;
using BrabeMex.Temperature;

namespace BrabeMex.Experiments
{
    [RequireComponent(typeof(PhotonView))]
    public class Thermometer : MonoBehaviourPun, IPunObservable, ITempReceiver
    {
        [SerializeField]
        private TextMeshProUGUI display;
        [SerializeField]
        private Transform mercury;
        [SerializeField]
        private TextMeshPro fText;
        [SerializeField]
        private TextMeshPro cText;
        [SerializeField]
        private float step = 5;
        
        public UnityEvent onReceiveTemperature;

        private NetworkedTempHandler _handlerCache;
        private GrabbableNetworkController _grabbable;
        
        private float _localTemp = 25;
        private float _goalTemp = 25;
        /// <summary>
        /// Starts at 50, the band for the initial 25°, so the scale labels are rebuilt only once
        /// the band changes.
        /// </summary>
        private int _localHigh = 50;
        
        private void Start()
        {
            _grabbable = GetComponent<GrabbableNetworkController>();
        }
        
        private void OnTriggerEnter(Collider other)
        {
            // Only one source is used at a time; a new one is taken only after OnTriggerExit
            // clears the current one.
            if (_handlerCache)
                return;

            if (!other.attachedRigidbody)
                return;

            if (other.attachedRigidbody.gameObject.IsTaggedAs("thermometer"))
                return;

            // Readings are picked up only while the thermometer is held.
            if (!_grabbable.IsHeldNetworked)
                return;

            if (!other.attachedRigidbody.TryGetComponent(out NetworkedTempHandler handler))
                return;

            if (!handler.ThermometerReading)
                return;
            
            _handlerCache = handler;
            onReceiveTemperature?.Invoke();
        }
        
        private void OnTriggerExit(Collider other)
        {
            if (other.attachedRigidbody && _handlerCache && other.attachedRigidbody.gameObject == _handlerCache.gameObject)
                _handlerCache = null;
        }
        
        private void Update()
        {
            if (Math.Abs(_localTemp - _goalTemp) >= float.Epsilon)
            {
                float change = Time.deltaTime * step * (_goalTemp < _localTemp ? -1 : 1);
                
                // Snaps to the goal when it is closer than one step. With step 5 and a 0.02 s
                // frame the change is 0.1, so a gap of 0.05 lands exactly on the goal.
                _localTemp = Mathf.Abs(_localTemp - _goalTemp) < Mathf.Abs(change) ? _goalTemp : _localTemp + change;

                // Picks the top label of the scale: 72° gives 100, 0° gives 20 and -60° gives -30.
                int high = _localTemp switch
                {
                    <= 50 and > 0 => 50,
                    > 50 and <= 100 => 100,
                    > 100 => 150,
                    <= 0 and > -50 => 20,
                    _ => -30
                };

                if (_localHigh != high)
                {
                    string highStr = "";
                    string lowStr = "";
            
                    // Builds eight labels going down by 10 from the top, for example 100 to 30,
                    // with the Fahrenheit column converted from the same values.
                    for (int i = 0; i < 8; i++)
                    {
                        highStr = highStr + Mathf.Round(high - 10 * i) + "\n";
                        lowStr = lowStr + Mathf.Round(ThermalModulator.ConvertToFahrenheit(high - 10 * i)) + "\n";
                    }
            
                    _localHigh = high;
                    cText.text = highStr;
                    fText.text = lowStr;
                }

                // high - 70 is the bottom label, so the temperature is remapped from the displayed
                // scale onto the mercury's y-scale of 3 to 155.
                float height = _localTemp.Remap(high - 70, high, 3, 155);
                Vector3 localScale = mercury.localScale;
                localScale = new Vector3(localScale.x, height, localScale.z);
                mercury.localScale = localScale;
            }

            if (!_handlerCache)
                return;
            
            DisplayTemperature(_handlerCache.GetTemperature());
        }

        private void DisplayTemperature(float temp)
        {
            if (!display.enabled)
                display.enabled = true;

            display.text = temp.GetTruncatedDecimalString() + "°C";
            _goalTemp = temp;
        }

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(display.enabled);
                stream.SendNext(_handlerCache ? _handlerCache.photonView.ViewID : -1);
            }
            else if (stream.IsReading)
            {
                display.enabled = (bool)stream.ReceiveNext();
                int viewId = (int)stream.ReceiveNext();

                // With nothing to read, remote clients clear their current source.
                if (viewId == -1)
                    _handlerCache = null;
                // A hidden display or a missing source needs no handler lookup.
                if (!display.enabled || viewId == -1) 
                    return;
                
                var handler = PhotonNetwork.GetPhotonView(viewId).GetComponent<NetworkedTempHandler>();

                // The same source as before needs no refresh; a new source is cached and its value
                // shown at once.
                if (handler == _handlerCache)
                    return;
                
                _handlerCache = handler;
                DisplayTemperature(_handlerCache.GetTemperature());
            }
        }

        /// <summary>
        /// Ignored while a source is held against the thermometer. Otherwise the number display is
        /// hidden and only the mercury follows the ambient value.
        /// </summary>
        public void OnTempChanged(float temperature)
        {
            if (_handlerCache)
                return;
            
            if (display.enabled)
                display.enabled = false;

            _goalTemp = temperature;
        }
    }
}
