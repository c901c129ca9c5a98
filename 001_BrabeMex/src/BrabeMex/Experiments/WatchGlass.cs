/*
 * Records which dust a watch glass contains, taken from a bottle tagged "dust_bottle" through the
 * material of its child named "bottleDust_geo".
 */
using UnityEngine;
using BrabeMex.Misc;

namespace BrabeMex.Experiments
{
    public class WatchGlass : MonoBehaviour
    {
        public string ContainedDust { get; private set; } = "";

        public Material ContainedDustMat
        {
            get; private set;
        }

        public void SetDust(GameObject g)
        {
            if (g != null && g.IsTaggedAs("dust_bottle"))
            {
                var t = g.transform.Find("bottleDust_geo");
                if (t)
                {
                    ContainedDustMat = t.GetComponent<Renderer>().material;
                    ContainedDust = ContainedDustMat.name;
                    return;
                }
            }

            // Any other object, or a bottle without that child, clears both values.
            ContainedDustMat = null;
            ContainedDust = "";
        }
    }
}
