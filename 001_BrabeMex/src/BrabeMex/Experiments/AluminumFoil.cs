/*
 * Gives a foil sheet a length and width, each either preset or random, and scales the sheet to
 * match. It reports its mass from those sizes and completes an objective when it touches a scale.
 * Over Photon the writing side sends both sizes, and a reader takes them and rescales.
 */
using Photon.Pun;
using UnityEngine;
using BrabeMex.Length;
using BrabeMex.Mass;
using BrabeMex.Misc;

namespace BrabeMex.Experiments
{
    public class AluminumFoil : MonoBehaviour, IMass, ILength, IPunObservable
    {
        [SerializeField] private Renderer topRenderer, bottomRenderer;
        /// <summary>
        /// Either override, when above zero, replaces the random size picked in Start.
        /// </summary>
        [SerializeField] private float lengthOverride, widthOverride;

        /// <summary>
        /// Height is a fixed thickness; GetMass multiplies it by Density and the two sides.
        /// </summary>
        private const float
            Density = 2.7f,
            Height = 0.0016f;

        private float _length, _width;

        private void Start()
        {
            // Each renderer gets a new material built from its current one, so the grey tint is
            // set on that copy.
            topRenderer.material = new Material(topRenderer.material) { color = Color.gray };
            bottomRenderer.material = new Material(bottomRenderer.material) { color = Color.gray };

            // Picks 8 to 20 and rounds to two decimals: 12.3456 becomes 1234.56, rounds to 1235,
            // then 12.35.
            _length = lengthOverride > 0 ? lengthOverride : Mathf.Round(Random.Range(8f, 20f) * 100f) / 100f;
            _width = widthOverride > 0 ? widthOverride : Mathf.Round(Random.Range(8f, 20f) * 100f) / 100f;
            // The scale is set from the local values here, and again when a size is received over
            // the network.
            transform.localScale = new Vector3(_length, 1, _width);
        }
        
        public string GetTranslationKey() => "exp_label_length_width";
        /// <summary>
        /// Length and width fill the label's two parameters in that order.
        /// </summary>
        public string[] GetTranslationParams() => new[] { _length.ToString(), _width.ToString() };
        public float GetLength() => float.NaN; // useless, use mass

        /// <summary>
        /// With 10 by 10: 2.7 * 10 * 10 * 0.0016 = 0.432.
        /// </summary>
        public float GetMass() => Density * _length * _width * Height;

        private void OnTriggerEnter(Collider other)
        {
            // Completes objective 0 each time the foil enters a collider whose rigidbody object is
            // tagged scale.
            if (other.attachedRigidbody && other.attachedRigidbody.gameObject.IsTaggedAs("scale"))
            {
                VXRLModuleCompletion.CompleteObjective(0);
            }
        }

        /// <summary>
        /// Length then width are sent, and read back in the same order; changing either side's
        /// order would swap the sizes.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) {
            if (stream.IsWriting) {
                stream.SendNext(_length);
                stream.SendNext(_width);
            }
            else if (stream.IsReading) {
                _length = (float) stream.ReceiveNext();
                _width = (float) stream.ReceiveNext();
                transform.localScale = new Vector3(_length, 1, _width);
            }
        }
    }
}
