/*
 * Exposes an inspector-set GraphAsset under a string key, on a MonoBehaviourPun.
 */
using UnityEngine;
using Photon.Pun;

namespace BrabeMex.Data_Providers
{
    public class GraphProvider : MonoBehaviourPun, IDataProvider
    {
        public string key;
        public GraphAsset value;

        public string GetKey() => key;

        public object GetData() => this.value;
    }
}
