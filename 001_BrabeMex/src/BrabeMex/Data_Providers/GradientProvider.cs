using UnityEngine;

namespace BrabeMex.Data_Providers
{
    /// <summary>
    /// Exposes one named gradient; the Gradient instance itself is returned.
    /// </summary>
    public class GradientProvider : MonoBehaviour, IDataProvider
    {
        public string key;
        public Gradient value;

        public string GetKey() => key;

        public object GetData() => this.value;
    }
}
