using TMPro;

namespace BrabeMex.Misc
{
    /// <summary>
    /// A text component translates itself: the same as handing it to <see cref="VXRLTranslationHandler"/>,
    /// which fills it now (Immediate) or once the language's table is ready.
    /// </summary>
    public static class TranslationExtensions
    {
        public static void Translate(this TMP_Text tmp, VXRLTranslation t, params VXRLTranslation[] parameters)
            => VXRLTranslationHandler.Translate(tmp, t, parameters);

        public static void Translate(this TMP_Text tmp, string key, params VXRLTranslation[] parameters)
            => VXRLTranslationHandler.Translate(tmp, key, parameters);

        public static void TranslateImmediate(this TMP_Text tmp, string key, params VXRLTranslation[] parameters)
            => VXRLTranslationHandler.TranslateImmediate(tmp, key, parameters);
    }
}
