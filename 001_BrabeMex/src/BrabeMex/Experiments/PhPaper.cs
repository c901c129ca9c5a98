/*
 * Colours a pH test strip when the master client activates it with a pipette carrying a fluid that
 * has a known pH. Activate finds the first such fluid among the activator's tags, and
 * SetPaperColor sends the pH and the fluid's label key as a buffered telegram. Every client,
 * including ones that join later, then recolours the strip through SetPaperColorRPC, shows an
 * optional hint and writes a lab-report line. OnPhotonSerializeView keeps the linked flag, pH and
 * visibility in step between clients.
 */
using Photon.Pun;
using BrabeMex.Fluids;
using BrabeMex.Misc;
using TelegramSystem;
using UnityEngine;
using NaughtyAttributes;
using TMPro;
using UnityEngine.Events;
using BrabeMex.Crafting;

namespace BrabeMex.Experiments
{
    public class PhPaper : MonoBehaviourPun, IPunObservable, IActivationReceiver, ILazyTelegram
    {
        [SerializeField] private Gradient phGradient;
        [SerializeField] private Renderer colorRenderer;

        [SerializeField] private bool showHint;
        [ShowIf("showHint"), SerializeField] private TextMeshProUGUI hintText;

        [SerializeField] private bool setStartColor;
        [ShowIf("setStartColor"), SerializeField] private Color startColor;

        public UnityEvent onColored;

        /// <summary>
        /// Set once a reagent has been applied, which stops any later Activate from recolouring the
        /// strip.
        /// </summary>
        private bool _reagentLinked;
        private float _phOfStrip;

        /// <summary>
        /// Binds the colour telegram to SetPaperColorRPC, with parameters for pH, label key and the
        /// label's first parameter.
        /// </summary>
        public void LazyRegister() => Telegram.Register("set_ph_color",photonView,new System.Action<float,string,string>(SetPaperColorRPC));

        private void Start()
        {
            if (setStartColor == false)
                return;

            // The start colour goes on a new Material copied from the current one, so only this
            // strip's renderer is changed.
            var material = new Material(colorRenderer.material)
            {
                color = startColor
            };
            colorRenderer.material = material;
        }

        public void Activate(GameObject activator)
        {
            // Proceeds only on the master client, for an enabled, not yet linked strip, and for an
            // activator tagged "pippet".
            if (!PhotonNetwork.IsMasterClient || _reagentLinked || enabled == false || !activator.IsTaggedAs("pippet"))
                return;

            // The first tag naming a fluid with a pH wins; the loop stops there, so later tags are
            // ignored.
            foreach (var tag in activator.GetTags())
            {
                var reagent = FluidManager.Instance.GetFluid(tag);
                if (reagent.TryGetPh(out var ph))
                {
                    SetPaperColor(ph, reagent.GetTranslation());
                    break;
                }
            }
        }

        public void SetPaperColor(float ph, VXRLTranslation translation)
        {
            _phOfStrip = ph;
            // Only the first translation parameter's fallback text is sent, or an empty string if
            // there are no parameters, because the telegram carries a single string.
            var parameter = translation.Parameters?.Length > 0 ? translation.Parameters[0]?.FallbackText ?? string.Empty : string.Empty;
            // AllBuffered makes Photon replay the call to players who join later, so they see the
            // coloured strip too.
            photonView.SendTelegram("set_ph_color",RpcTarget.AllBuffered,_phOfStrip,translation.Key,parameter);
            _reagentLinked = true;
        }

        private void SetPaperColorRPC(float ph, string labelKey, string labelParamString)
        {
            var material = new Material(colorRenderer.material)
            {
                color = phGradient.Evaluate(ph / 14f)
            };
            colorRenderer.material = material;
            colorRenderer.gameObject.SetActive(true);

            if (showHint)
            {
                hintText.enabled = true;
                
                // The hint reads the fluid's label, a newline and the pH to one decimal, so 3.46
                // shows as "pH 3.5".
                VXRLTranslationHandler.TranslateFormattedImmediate(hintText, "{0}\npH {1}", 
                    new VXRLTranslation(labelKey).WithParameters(labelParamString),
                    string.Format("{0:0.0}", ph));
                
                // Every client that runs this adds the entry to its own LabReport, naming the
                // fluid only when the hint is shown.
                LabReport.Instance.AddWithTimeStamp(string.Format("Determined pH of {0} to be {1:0.0}",
                    VXRLTranslationHandler.Translate(labelKey),ph));
            }
            else
            {
                LabReport.Instance.AddWithTimeStamp(string.Format("Determined pH to be {0:0.0}",ph));
            }
            
            onColored.Invoke();
        }

        /// <summary>
        /// Write and read order must match: linked flag, pH, hint visibility, then renderer active
        /// state.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(_reagentLinked);
                stream.SendNext(_phOfStrip);
                // A missing hintText is sent as false, so the stream always carries four values.
                stream.SendNext(hintText != null && hintText.enabled);
                stream.SendNext(colorRenderer.gameObject.activeSelf);
            }
            else if (stream.IsReading)
            {
                _reagentLinked = (bool) stream.ReceiveNext();
                _phOfStrip = (float) stream.ReceiveNext();
                var hintEnabled = (bool) stream.ReceiveNext();
                if (hintText != null)
                    hintText.enabled = hintEnabled;
                colorRenderer.gameObject.SetActive((bool)stream.ReceiveNext());
            }
        }
    }
}
