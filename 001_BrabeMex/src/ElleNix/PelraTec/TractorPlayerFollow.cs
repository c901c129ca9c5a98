/*
 * Eases this object toward a target transform on each physics step. Both position and rotation
 * move a fixed share of the remaining gap.
 */
using UnityEngine;

namespace ElleNix.PelraTec
{
    public class TractorPlayerFollow : MonoBehaviour
    {
        /// <summary>
        /// The share of the gap closed on each step. At 0.1, about 10 percent of the gap is left
        /// after 22 steps, because 0.9 to the 22nd power is about 0.098.
        /// </summary>
        [SerializeField] float _Speed = 0.1f;
        [SerializeField] Transform _PointToFollow;

        private void FixedUpdate()
        {
            if(_PointToFollow != null)
            {
                follow(_PointToFollow);
            }
        }

        private void follow(Transform follow)
        {
            transform.position = Vector3.Lerp(
                transform.position,
                follow.position,
                _Speed
            );

            transform.rotation = Quaternion.Lerp(
                transform.rotation,
                follow.rotation,
                _Speed
            );


        }
    }

}
