/*
 * Exposes an inspector-set Color under a string key through IDataProvider.
 */
using UnityEngine;

namespace BrabeMex.Data_Providers
{
    public class ColorProvider : MonoBehaviour, IDataProvider
    {
        public string key;
        public Color value;

        public string GetKey() => key;

        public object GetData() => this.value;
    }
}
