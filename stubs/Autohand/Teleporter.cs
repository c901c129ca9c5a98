// Stands in for Autohand's Teleporter component (namespace Autohand): a scene reference only; its callers call no member.
using UnityEngine;

namespace Autohand
{
    public class Teleporter : MonoBehaviour
    {
    }
}
