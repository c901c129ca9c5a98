/*
 * On Awake, gives each listed GraphAsset its array position as its index and publishes the array
 * statically for GraphAsset.Deserialize.
 */
using UnityEngine;

namespace BrabeMex.Data_Providers
{
    public class GraphRegistry : MonoBehaviour
    {
        public static GraphAsset[] Graphs { get; private set; }

        [SerializeField]
        private GraphAsset[] graphsIn;

        private void Awake()
        {
            for (short i = 0; i < graphsIn.Length; i++)
            { graphsIn[i].Register(i); }

            Graphs = graphsIn;
        }
    }
}
