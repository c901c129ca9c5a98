/*
 * Names of the stable and latest text moderation models.
 */
namespace OpenAI
{
    public static class ModerationModel
    {
        public const string Stable = "text-moderation-stable";
        public const string Latest = "text-moderation-latest";
    }
}
