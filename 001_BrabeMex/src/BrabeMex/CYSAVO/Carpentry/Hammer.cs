/*
 * Hammer component that adds no behavior of its own.
 */
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class Hammer : MonoBehaviour
    {
    }
}
