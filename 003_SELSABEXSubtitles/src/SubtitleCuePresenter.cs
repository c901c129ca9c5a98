using System;
using TMPro;
using UnityEngine;

namespace SELSABEX.Subtitles
{
    /// <summary>Presentation contract for assigning localized text to a concrete text component.</summary>
    public interface ISubtitleCuePresenter { void Present(TMP_Text target, SubtitleCueContext cue, string sourceText); void HoldForClosing(TMP_Text target); void Clear(TMP_Text target); }

    /// <summary>Provides application-owned display text without coupling playback timing to translation storage.</summary>
    public interface ISubtitleTextResolver
    {
        /// <summary>
        /// Raised when resolved text may differ for the same cue, for example after a language
        /// change.
        /// </summary>
        event Action TextChanged;
        /// <summary>
        /// Returns the display text for the given cue.
        /// </summary>
        string Resolve(SubtitleCueContext cue);
    }

    /// <summary>
    /// Base of the presenter components that a SELSABEXSubtitleManager accepts in its
    /// subtitlePresenter field.
    /// </summary>
    public abstract class SubtitleCuePresenter : MonoBehaviour, ISubtitleCuePresenter
    {
        public abstract void Present(TMP_Text target, SubtitleCueContext cue, string sourceText);
        public abstract void HoldForClosing(TMP_Text target);
        public abstract void Clear(TMP_Text target);
    }
}
