using System;

namespace BrabeMex.Network
{
    /// <summary>
    /// A single value as the labs API takes it in a request body: {"value": ...}.
    /// </summary>
    [Serializable]
    public class ALambda<T>
    {
        public T value;

        public ALambda(T value)
        {
            this.value = value;
        }
    }
}
