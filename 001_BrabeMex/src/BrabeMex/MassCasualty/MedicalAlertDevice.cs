/*
 * Empty component with no fields or behavior of its own.
 */
using UnityEngine;
using BrabeMex.GlobalVariables;

namespace BrabeMex.MassCasualty
{
    public class MedicalAlertDevice : MonoBehaviour
    {

    }
}
