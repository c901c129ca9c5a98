/*
 * Exposes an inspector-set float under a string key; GetData is virtual so subclasses can change
 * what is returned.
 */
using UnityEngine;

namespace BrabeMex.Data_Providers
{
    public class FloatProvider : MonoBehaviour, IDataProvider
    {
        public string key;
        public float value;

        public string GetKey() => key;

        public virtual object GetData() => this.value;
    }
}
