/*
 * Reports a length value plus a translation key and parameters for displaying it.
 */
namespace BrabeMex.Length
{
    public interface ILength
    {
        string GetTranslationKey();
        string[] GetTranslationParams();
        float GetLength();
    }
}
