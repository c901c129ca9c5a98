/*
 * Exposes an inspector-set string under a string key through IDataProvider.
 */
using UnityEngine;
using Photon.Pun;

namespace BrabeMex.Data_Providers
{
    public class StringProvider : MonoBehaviour, IDataProvider
    {
        public string key;
        public string value;

        public string GetKey() => key;

        public object GetData() => this.value;
    }
}
