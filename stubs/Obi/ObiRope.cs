// Stands in for Obi Rope's ObiRope and ObiRopeCursor (namespace Obi): no rope is simulated here; the cursor keeps the
// length it is given.
using UnityEngine;

namespace Obi
{
    public class ObiRope : MonoBehaviour { }

    public class ObiRopeCursor : MonoBehaviour
    {
        float length;

        public void ChangeLength(float newLength) => length = newLength;
    }
}
