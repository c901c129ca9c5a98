/*
 * Declares an empty component with no fields or behaviour of its own.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class Truss : MonoBehaviour
    {

    }
}
