/*
 * A FloatProvider whose GetData draws a fresh value between min and max, both inclusive, and
 * stores it in value on each call.
 */
using UnityEngine;

namespace BrabeMex.Data_Providers
{
    public class RandomFloatProvider : FloatProvider
    {
        public float min;
        public float max;

        public override object GetData()
        {
            value = Random.Range(min, max);
            return base.GetData();
        }
    }
}
