/*
 * Shows a length reading on a networked ruler. Only on the master client, while the ruler is held,
 * a trigger contact with a rigidbody carrying an ILength sends that object's translation key and
 * parameters to all clients, at most once every half second. Each client then enables its display,
 * translates the text into it, fires onRecieveLength and logs the reading to the lab report.
 * LazyRegister binds the telegram name to the handler, so it must run before any telegram arrives.
 */
using Photon.Pun;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.Length
{
    [RequireComponent(typeof(PhotonView))]
    public class Ruler : MonoBehaviourPun, ILazyTelegram
    {
        [SerializeField] private TextMeshProUGUI display;
        public UnityEvent onRecieveLength;

        private ILength _latestInput;

        /// <summary>
        /// The time before which new contacts are ignored. Each send sets it to the current time
        /// plus 0.5 s.
        /// </summary>
        private float _coolDown;

        private GrabbableNetworkController _grabbable;

        public void LazyRegister()
        {
            Telegram.Register("display_ruler_measurement", photonView, new System.Action<string, string[]>(DisplayMeasurementRPC));
        }

        private void Start()
        {
            _grabbable = GetComponent<GrabbableNetworkController>();
        }

        private void OnTriggerEnter(Collider other)
        {
            if (!PhotonNetwork.IsMasterClient) return;
            if (_coolDown > Time.time) return;

            if (!_grabbable.IsHeldNetworked) return;

            if (!other.attachedRigidbody) return;
            if (!other.attachedRigidbody.TryGetComponent(out ILength length)) return;
            
            _latestInput = length;
            _coolDown = Time.time + .5f;
            
            photonView.SendTelegram("display_ruler_measurement", RpcTarget.All, _latestInput.GetTranslationKey(), _latestInput.GetTranslationParams());
        }

        private void DisplayMeasurementRPC(string translationKey, string[] translationParams)
        {
            if (!display.enabled)
                display.enabled = true;

            VXRLTranslation[] parsedParams = new VXRLTranslation[translationParams.Length];
            for (int i = 0; i < translationParams.Length; i++)
            {
                // Each string is converted to a VXRLTranslation through that type's conversion
                // from string.
                parsedParams[i] = translationParams[i];
            }
            
            VXRLTranslationHandler.TranslateImmediate(display, translationKey,parsedParams);
            
            onRecieveLength?.Invoke();
            // The log reads the text back from the display after translation, so it records the
            // translated reading.
            LabReport.Instance.AddWithTimeStamp($"Recorded length of {display.text} with ruler");
        }
    }
}
