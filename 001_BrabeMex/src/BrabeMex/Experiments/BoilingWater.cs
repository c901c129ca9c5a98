/*
 * On the master client only, this calls Activate(false) again and again at random intervals.
 */
using Photon.Pun;
using UnityEngine;
using BrabeMex.Crafting;

namespace BrabeMex.Experiments
{
    public class BoilingWater : Activatable
    {
        private void Update()
        {
            if (!PhotonNetwork.IsMasterClient) return;
            
            if (_t <= 0)
            {
                // The integer overload excludes the maximum, so the next wait is 1 to 9 seconds.
                _t = Random.Range(1, 10);
                if (PhotonNetwork.IsMasterClient)
                    Activate(false);
            }

            _t -= Time.deltaTime;
        }

        private float _t = 1;
    }
}
