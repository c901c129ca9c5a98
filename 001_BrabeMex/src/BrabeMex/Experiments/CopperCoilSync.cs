/*
 * Copies a coil's first blend shape weight and material colour from the Photon writer to readers.
 * The colour is sent as red, green and blue only, and readers rebuild it with an alpha of 1.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.Serialization;

namespace BrabeMex.Experiments
{
    public class CopperCoilSync : MonoBehaviour, IPunObservable
    {
        [SerializeField] private SkinnedMeshRenderer blendShape;
        [SerializeField] private Renderer mainRenderer;

        /// <summary>
        /// Added to the received RGB to give an alpha of 1.
        /// </summary>
        private readonly Vector4 _alpha = new Vector4(0, 0, 0, 1);

        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(blendShape.GetBlendShapeWeight(0));
                // Narrowing Color to Vector4 and then to Vector3 keeps only red, green and blue.
                stream.SendNext((Vector3) (Vector4)mainRenderer.material.color);
            }
            else
            {
                var newWeight = (float) stream.ReceiveNext();
                var newColor = (Color)((Vector4)(Vector3) stream.ReceiveNext() + _alpha);
                
                // The weight is set only when it differs by more than float epsilon.
                if (Mathf.Abs(newWeight - blendShape.GetBlendShapeWeight(0)) > Mathf.Epsilon)
                {
                    blendShape.SetBlendShapeWeight(0, newWeight);
                }

                // The renderer's own material instance is tinted, and only when the colour differs.
                if (newColor == mainRenderer.material.color)
                {
                    return;
                }

                mainRenderer.material.color = newColor;
            }
        }
    }
}
