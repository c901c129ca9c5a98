/*
 * Turns SpecialTags values into the strings the tag system stores. Known values come from a fixed
 * switch, and any other value falls back to its lowercased enum name.
 */
namespace BrabeMex.Misc.Tags
{
    public static class SpecialTagsExtension
    {
        /// <summary>
        /// Used for values the switch does not list: a value named FOO would give "foo", and each
        /// call logs a warning, which is why listing values in the switch matters.
        /// </summary>
        private static string GetDefault(SpecialTags tag)
        {
            string name = tag.ToString();
            string lower = name.ToLower();
            UnityEngine.Debug.LogWarning($"Tag {name} has not been added to the conversion table, conversion will be slow!");
            return lower;
        }

        /// <summary>
        /// Tags stores and compares these strings, so changing one changes which existing tags a
        /// SpecialTags value matches.
        /// </summary>
        public static string GetString(this SpecialTags tag)
        {
            switch (tag)
            {
                case SpecialTags.STATIC: return "static";
                case SpecialTags.TELEPORTAL: return "teleportal";
                case SpecialTags.PROVIDER: return "provider";
                case SpecialTags.STATION: return "station";
                case SpecialTags.ADDITIVE: return "additive";
                case SpecialTags.DEPRECATED_TAG_2: return "xxxx";
                case SpecialTags.ACTIVATABLE: return "activatable";
                case SpecialTags.NO_THROW: return "no_throw";
                case SpecialTags.CAN_TRASH: return "can_trash";
                case SpecialTags.CRAFT_ON_ACTIVATE: return "craft_on_activate";
                case SpecialTags.POUR_FILL_CONTAINER: return "pour_fill_container";
                case SpecialTags.FEEDBACK: return "feedback";
                case SpecialTags.Player: return "player";
                default: return GetDefault(tag);
            }
        }
    }
}
