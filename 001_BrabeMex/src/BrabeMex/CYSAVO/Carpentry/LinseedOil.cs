/*
 * Pourable subtype for linseed oil that adds no behavior of its own.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class LinseedOil : Pourable
    {
        private void Start()
        {
        }

        private void Update()
        {
        }
    }
}
