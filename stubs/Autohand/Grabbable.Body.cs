// Stands in for Autohand's Grabbable.body (called by 001's creator-space nodes and toolkit): the grabbable's Rigidbody, found on its object when first asked.
using UnityEngine;

namespace Autohand
{
    public partial class Grabbable
    {
        Rigidbody bodyCache;

        public Rigidbody body
        {
            get
            {
                if (bodyCache == null) bodyCache = GetComponent<Rigidbody>();
                return bodyCache;
            }
            set { bodyCache = value; }
        }
    }
}
