using System;

namespace AIPlayer
{
    /// <summary>
    /// Brings values written by older versions of the experience player to the current ones.
    /// </summary>
    public static class ExperiencePlayerVersionConverter
    {
        private const string AvatarPrefix = "avatar_";

        /// <summary>
        /// An avatar named by its variant (e.g. "Clayton", any letter case) becomes the name of its
        /// bundle, "avatar_" and the variant in lower case, as the avatar loader names bundles.
        /// Names already in that form, and names of no variant, are returned as given.
        /// </summary>
        public static string ConvertOldAvatarNameToNewAvatarName(string avatarName)
        {
            if (string.IsNullOrEmpty(avatarName) || avatarName.StartsWith(AvatarPrefix, StringComparison.OrdinalIgnoreCase))
            {
                return avatarName;
            }
            foreach (string variant in Enum.GetNames(typeof(AvatarVariantNames)))
            {
                if (string.Equals(variant, avatarName, StringComparison.OrdinalIgnoreCase))
                {
                    return AvatarPrefix + variant.ToLowerInvariant();
                }
            }
            return avatarName;
        }

        /// <summary>
        /// The OpenAI voice that an ElevenLabs voice of an older experience was replaced by. No
        /// table of those ElevenLabs voices ships with the project, so every voice is returned as
        /// given, which callers read as "not converted".
        /// </summary>
        public static string ConvertElevenLabsToOAIVoice(string voice)
        {
            return voice;
        }
    }
}
