/*
 * Resolves keys from the bundled translation database per language and applies the result to
 * TextMeshPro labels. The database is shared static state, so the constructor unloads and reloads
 * it for each test and Dispose unloads it again. Resolve falls back to English when a language has
 * no entry, unless the translation carries its own fallback text, and it fills templates from
 * WithParameters. ApplyToTmp changes direction and alignment only for a right-to-left language
 * definition.
 */
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.AStart
{
    // The bundled translation database (Resources/VXRLTranslationDatabase) and right-to-left display.
    public class LocalizationTests : EngineRun
    {
        public LocalizationTests()
        {
            // Unloading first drops any database left by an earlier test, so Load starts clean.
            VXRLTranslationData.Unload();
            VXRLTranslationData.Load();
        }

        public override void Dispose()
        {
            VXRLTranslationData.Unload();
            base.Dispose();
        }

        [Fact]
        public void ArabicTextIsShownRightToLeft()
        {
            string text = VXRLTranslationData.Resolve(new VXRLTranslation("vxrl_lobby"), "arabic");
            var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();

            VXRLTranslationRtl.ApplyToTmp(label, text, TextAlignmentOptions.Left, VXRLTranslationData.Database.GetLanguageDefinition("arabic"));

            Assert.Equal("الردهة", text);
            Assert.True(label.isRightToLeftText);
            // The Left alignment passed in is mirrored to Right for the right-to-left language.
            Assert.Equal(TextAlignmentOptions.Right, label.alignment);
        }

        [Fact]
        public void EnglishTextKeepsItsAlignment()
        {
            var label = new GameObject("Label").AddComponent<TextMeshProUGUI>();

            VXRLTranslationRtl.ApplyToTmp(label, VXRLTranslationData.Resolve(new VXRLTranslation("vxrl_lobby"), "english"),
                TextAlignmentOptions.Left, VXRLTranslationData.Database.GetLanguageDefinition("english"));

            // For English the text is passed through unchanged and neither direction nor alignment
            // changes.
            Assert.Equal("Lobby", label.text);
            Assert.False(label.isRightToLeftText);
            Assert.Equal(TextAlignmentOptions.Left, label.alignment);
        }

        [Fact]
        public void AMissingTranslationFallsBackToEnglishUnlessTheCallerGaveItsOwnText()
        {
            // This key has no Arabic entry, so the English text comes back.
            Assert.Equal("Sign-in failed for an unknown reason.",
                VXRLTranslationData.Resolve(new VXRLTranslation("vxrlmenu_signin_error_unknown"), "arabic"));
            Assert.Equal("خطأ",
                VXRLTranslationData.Resolve(new VXRLTranslation("vxrlmenu_signin_error_unknown").WithFallbackText("خطأ"), "arabic"));
        }

        [Fact]
        public void ParametersFillTheTemplate()
        {
            // The single parameter fills the template's slot after the translated label.
            Assert.Equal("Room Code: 4821",
                VXRLTranslationData.Resolve(new VXRLTranslation("vxrlmenu_roomlist_roomcode").WithParameters("4821"), "english"));
        }
    }
}
