/*
 * Exposes a serialized float as a length with a translation key, and passes the value as a
 * truncated decimal string for the translation's single parameter.
 */
using BrabeMex.Data_Providers;
using BrabeMex.Misc;

namespace BrabeMex.Length
{
    public class LengthProvider : FloatProvider, ILength
    {
        public string translationKey;
        public string unit;
        public float GetLength() => value;
        public string GetTranslationKey() => translationKey;

        public string[] GetTranslationParams() => new[]
        {
            value.GetTruncatedDecimalString()
        };
    }
}
