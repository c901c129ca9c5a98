/*
 * Lists assistant identifiers, chat model choices and voice names used to select chat-based AI
 * settings.
 */
using Newtonsoft.Json.Converters;
using UnityEngine;

namespace valvivel.web.ai
{
    public enum OAI_Assistant
    {
        Negotiator,
        RalderoPatient,
        DrariviaSalesRep,
        JohnnyAppleseed,
        OliviaTaylor,
        GeorgeHenderson,
        AshaGill,
        ZoeWeatherby,
        JeremiahDixon,
        LaurenPinkster,
        PatrickWilson,
        ErnestineBaker,
        ShirleyBarnhardt,
        TrudyDaniels,
        MichaelPaul,
        IanYarborough,
        SiennaHillaire,
        DanteSankofa,
        CalvinJacksonSr,
        /// <summary>
        /// Because None comes last, its value is 19, after the nineteen named assistants, rather
        /// than the default 0.
        /// </summary>
        None,
    }

    public enum OAI_Model
    {
        /// <summary>
        /// InspectorName changes only the label Unity's Inspector shows; the values stay GPT35T 0,
        /// GPT4T 1, GPT4o 2.
        /// </summary>
        [InspectorName("gpt-3.5-turbo")]    GPT35T,
        [InspectorName("gpt-4-turbo")]      GPT4T,
        [InspectorName("gpt-4o")]           GPT4o,
    }

    public enum OAI_Voice
    {
        Alloy,
        Ash,
        Ballad,
        Echo,
        Fable,
        Nova,
        Onyx,
        Sage,
        Shimmer,
        Verse,
    }
}
