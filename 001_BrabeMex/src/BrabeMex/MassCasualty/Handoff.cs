/*
 * Component whose Start body is empty, so it adds no runtime behavior.
 */
using UnityEngine;
using BrabeMex.GlobalVariables;

namespace BrabeMex.MassCasualty
{
    public class Handoff : MonoBehaviour
    {
        private void Start()
        {

        }
    }
}
