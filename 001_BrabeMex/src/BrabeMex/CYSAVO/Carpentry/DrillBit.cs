/*
 * A PowerdrillBit subtype that DrillZone looks up on an entering rigidbody to reach its drill.
 */
using Autohand;
using UnityEngine;
using UnityEngine.Events;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class DrillBit : PowerdrillBit
    {
    }
}
