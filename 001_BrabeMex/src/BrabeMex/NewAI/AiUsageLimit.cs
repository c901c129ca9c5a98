using BrabeMex.Startup;

namespace BrabeMex.NewAI
{
    /// <summary>
    /// The message shown when the free AI demo time is used up. The reason differs by whether the
    /// user is logged in and holds a VXR Sub licence, so the notice names the action they can take
    /// instead of a generic "you are out".
    /// </summary>
    public static class AiUsageLimit
    {
        /// <summary>
        /// All three wordings are built once and translated again on every read, so a language
        /// change is picked up.
        /// </summary>
        private static readonly VXRLTranslation usageTranslationAccount = new VXRLTranslation("ai_usage_no_account");
        private static readonly VXRLTranslation usageTranslationLicense = new VXRLTranslation("ai_usage_no_license");
        private static readonly VXRLTranslation usageTranslation = new VXRLTranslation("ai_usage");

        /// <summary>
        /// The limit message already wrapped in the transcript's own highlight, ready to put on a
        /// transcript line.
        /// </summary>
        public static string TranscriptNote()
        {
            return AiTranscriptLine.Highlight(MessageForCurrentUser());
        }

        /// <summary>
        /// The sentence to show right now, worked out from the signed-in account at the moment it is
        /// read.
        /// </summary>
        public static string MessageForCurrentUser()
        {
            var account = VXRAccount.Instance;

            // No account instance is treated the same as a signed-out user.
            if (account == null || !account.IsLoggedIn)
                return VXRLTranslationHandler.Translate(usageTranslationAccount);

            if (!HasVxrSub(account))
                return VXRLTranslationHandler.Translate(usageTranslationLicense);

            return VXRLTranslationHandler.Translate(usageTranslation);
        }

        //a logged in account whose purchases do not include the VXR Sub gets the upgrade wording
        //instead. This looks for "vxrsub" with no respect for case
        private static bool HasVxrSub(VXRAccount account)
        {
            // Any product ID containing "vxrsub", in any letter case, counts as the subscription;
            // null entries and empty IDs are skipped.
            if (account.purchases == null || account.purchases.Count == 0)
                return false;

            for (int i = 0; i < account.purchases.Count; i++)
            {
                var id = account.purchases[i]?.productID;
                if (!string.IsNullOrEmpty(id) && id.IndexOf("vxrsub", System.StringComparison.OrdinalIgnoreCase) >= 0)
                    return true;
            }

            return false;
        }
    }
}
