/*
 * Exposes an inspector-set int under a string key through IDataProvider.
 */
using UnityEngine;
using Photon.Pun;

namespace BrabeMex.Data_Providers
{
    public class IntProvider : MonoBehaviour, IDataProvider
    {
        public string key;
        public int value;

        public string GetKey() => key;

        public object GetData() => this.value;
    }
}
