/*
 * AI character types: activity states, avatar presets, listening modes, OpenRouter subsystem keys
 * and text-to-speech providers.
 */
namespace BrabeMex.NewAI
{
    public enum AiActivity
    {
        Idle,
        Hearing,
        Thinking,
        Talking,
        Deafened,
        Offline
    }

    /// <summary>
    /// Values are implicit ordinals, so inserting a preset anywhere but the end renumbers every
    /// later one; Null is an ordinary member at 22, not zero.
    /// </summary>
    public enum AiAvatarPreset
    {
        Aanya,
        Albus,
        Amina,
        Andrew,
        Clayton,
        Curtis,
        Dantesankofa,
        Eddie,
        EinsteinTest,
        Ernestinebaker,
        Hasan,
        Ianyarbourough,
        Jenniferkingston,
        Jeremiahdixon,
        Kai,
        Kathan,
        Kenny,
        Laurenpinkster,
        Mammakingston,
        Melvinbrown,
        Michaelpaul,
        Mradebayo,
        Null,
        Olivia,
        Oreoluwaadebayo,
        Patrickwilson,
        Red,
        Robin,
        Shirleybarnhardt,
        Siennasthillaire,
        Sophia,
        Terry,
        Tony,
        Trudydaniels,
        Zoeweatherby,
        Kenny_Clear_Glasses,
        Mradebayo_No_Beard,
        Terry_No_Glasses,
        Wendy,
        HarperLee,
        Edison,
        Mary,
        Joseph,
        WiseManA,
        WiseManB,
        WiseManC
    }

    /// <summary>
    /// The aliases share Trigger's value 0, so a stored or compared value cannot tell them apart
    /// and ToString may return any of the equal names; only Click differs, with value 1.
    /// </summary>
    public enum AiListeningMode
    {
        Trigger,
        Click,
        // The names the conversation, listener and session files give Trigger, the hearing-zone
        // (voice-activated) mode.
        None = Trigger,
        OpenMic = Trigger,
        UnlockMic = Trigger
    }

    /// <summary>
    /// String constants naming the conversation and translation subsystems.
    /// </summary>
    public static class AiOpenRouterSubsystem
    {
        public const string Conversation = "conversation";
        public const string Translation = "translation";
    }

    public enum AiTtsProvider
    {
        ElevenLabs,
        Xai
    }
}
