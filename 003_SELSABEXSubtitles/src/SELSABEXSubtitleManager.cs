/*
 * Each frame, this manager picks one playback source and shows the subtitle cue for that source's
 * current time in a TMP text, and optionally fades and opens or closes a caption window.
 * LateUpdate polls every binding's clock and updates that binding's runtime state. The winner is
 * chosen by priority, and ties go to the source that started playing most recently. The cue at the
 * winner's time is looked up in its translation map and written either directly or through an
 * enabled presenter. Clear undoes whatever was written and remembers nothing of the old presenter
 * or display, so any change of source, seek or presenter swap runs it before new text is applied.
 * UpdateWindow then drives the window's fade and active state.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace SELSABEX.Subtitles
{
    [AddComponentMenu("Subtitles/SELSABEX Subtitle Manager")]
    public sealed class SELSABEXSubtitleManager : MonoBehaviour
    {
        [Serializable]
        public sealed class PlaybackBinding
        {
            [Tooltip("Assign an AVProSubtitleClock, UnityVideoSubtitleClock or AudioSourceSubtitleClock component. Its player reference is configured on that component.")] public SubtitlePlaybackClock playbackClock;
            [Tooltip("Optional explicit player reference for Inspector setup and missing-clock warnings.")] public Component playbackTarget;
            public SubtitleTranslationMap map;
            /// <summary>
            /// Empty when no map is assigned.
            /// </summary>
            public string label { get { return map == null ? string.Empty : map.videoId; } }
            public int priority;
            /// <summary>
            /// Runtime-only state kept by LateUpdate: whether the source was active last frame, the
            /// serial of its latest cold start, its last reported time, and whether the missing-map
            /// warning was already logged for this activation.
            /// </summary>
            [NonSerialized] internal bool active;
            [NonSerialized] internal long activation;
            [NonSerialized] internal double previousTime;
            [NonSerialized] internal bool warned;
        }

        public TMP_Text display;
        [Tooltip("Assign a SubtitleTranslationPresenter component to use the translation database. Only subtitle presenter components are accepted. Empty uses the map's source text.")] public SubtitleCuePresenter subtitlePresenter;
        public bool holdLastCueBetweenCues;
        public bool HasVisibleCue { get; private set; }
        public SubtitleCueContext CurrentCue { get; private set; }
        public event Action<SubtitleCueContext> CueChanged;

        [Header("Optional caption window")]
        public Transform subtitleWindow;
        public CanvasGroup windowCanvasGroup;
        public bool hideWindowWhilePaused;
        public bool followViewer;
        public Transform viewer;
        public Transform displayRoot;
        public List<PlaybackBinding> playbackSources = new List<PlaybackBinding>();
        /// <summary>
        /// Stays -1 while no source is active.
        /// </summary>
        public int ActiveSourceIndex { get; private set; } = -1;

        /// <summary>
        /// Makes the next LateUpdate present the current cue again even if it has not changed, for
        /// example after translated text changes.
        /// </summary>
        public void RefreshCurrentSubtitle() { refresh = true; }

        /// <summary>
        /// Incremented once per cold start of any source, so a larger activation value means a
        /// later start.
        /// </summary>
        long serial;
        PlaybackBinding selected;
        SubtitleTranslationMap selectedMap;
        /// <summary>
        /// Remembered so that a change of the selected map's sourceFingerprint counts as a source
        /// change and clears the display.
        /// </summary>
        string selectedFingerprint;
        public bool showDuringPause = true;
        public bool openOnlyWithSubtitleText = true;
        public bool deactivateWindowWhenClosed = true;
        [Min(0f)] public float fadeDuration = 0.2f;
        public Vector3 viewerLocalOffset = new Vector3(0f, -0.35f, 1.5f);

        ISubtitleCuePresenter boundPresenter;
        TMP_Text boundDisplay;

        bool refresh;
        TMP_Text fadedDisplay;
        /// <summary>
        /// The display's alpha as first seen by UpdateWindow; it is restored when the display is
        /// swapped or the manager is disabled.
        /// </summary>
        float authoredAlpha = 1f;

        void OnEnable() { refresh = true; }
        void OnDisable()
        {
            // Marking every binding inactive makes the next play after re-enabling a cold start
            // with a new activation serial.
            Clear(); selected = null; ActiveSourceIndex = -1;
            foreach (var b in playbackSources) if (b != null) b.active = false;
            UpdateWindow(false, true);
            if (fadedDisplay != null) fadedDisplay.alpha = authoredAlpha;
            fadedDisplay = null;
        }
        void LateUpdate()
        {
            if (followViewer && viewer != null && displayRoot != null) { displayRoot.position = viewer.TransformPoint(viewerLocalOffset); displayRoot.rotation = viewer.rotation; }
            PlaybackBinding winner = null; SubtitlePlaybackState winnerState = default; bool winnerDiscontinuity = false; int winnerIndex = -1;
            for (int i = 0; i < playbackSources.Count; i++)
            {
                PlaybackBinding binding = playbackSources[i]; if (binding == null) continue;
                ISubtitleClock clock = binding.playbackClock;
                // A missing or disabled clock contributes the default state.
                SubtitlePlaybackState s = binding.playbackClock != null && binding.playbackClock.isActiveAndEnabled && clock != null ? clock.GetSubtitlePlaybackState() : default;
                // NaN, infinite or negative times make the source count as not playing.
                bool active = s.IsActive && !double.IsNaN(s.TimeSeconds) && !double.IsInfinity(s.TimeSeconds) && s.TimeSeconds >= 0d;
                // Only a backward step of more than 0.05 s counts as a jump: previous 12.00 and
                // now 11.90 gives 11.95 < 12.00, a jump; now 11.97 gives 12.02, no jump.
                bool jump = s.IsDiscontinuity || (active && binding.active && s.TimeSeconds + 0.05d < binding.previousTime);
                // Pause and resume count as continuation; seeks and backward jumps force the cue to be re-applied.
                // A cold play starts a new activation so the later source wins among equal priorities.
                if (active && !binding.active) binding.activation = ++serial;
                // The time is stored even for inactive sources, so the first active frame is never
                // compared against a stale time.
                binding.active = active; binding.previousTime = s.TimeSeconds;
                bool mapReady = binding.map != null && binding.map.Timeline.IsValid;
                // A missing map or an invalid timeline is logged once per activation, attached to
                // the clock when there is one, otherwise to this manager.
                if (active && !mapReady && !binding.warned) { string sourceName = binding.playbackClock != null ? binding.playbackClock.gameObject.name + " (" + binding.playbackClock.GetType().Name + ")" : "Playback source " + (i + 1); string reason = binding.map == null ? "Translation map is empty (not assigned). Assign a SubtitleTranslationMap to this source in the SELSABEX Subtitle Manager inspector." : "Translation map '" + binding.map.name + "' has an invalid subtitle timeline: " + binding.map.Timeline.Error; Debug.LogWarning("[Subtitles] " + sourceName + ": " + reason, binding.playbackClock != null ? (UnityEngine.Object)binding.playbackClock : this); binding.warned = true; }
                // Resetting here lets the warning appear again after the source stops or its map
                // becomes valid.
                if (!active || mapReady) binding.warned = false;
                if (!active) continue;
                // Higher priority wins; on equal priority the larger activation serial wins.
                // Sources A and B both at priority 1 with serials 3 and 5 give B; when both values
                // are equal the earlier list entry keeps the win.
                if (winner == null || binding.priority > winner.priority || (binding.priority == winner.priority && binding.activation > winner.activation))
                { winner = binding; winnerState = s; winnerDiscontinuity = jump; winnerIndex = i; }
            }
            // A disabled presenter is ignored and the map's source text is written instead.
            ISubtitleCuePresenter activePresenter = subtitlePresenter != null && subtitlePresenter.isActiveAndEnabled ? subtitlePresenter : null;
            bool sourceChanged = winner != selected || (winner != null && winner.map != selectedMap) || (winner != null && winner.map != null && winner.map.sourceFingerprint != selectedFingerprint);
            bool presenterChanged = activePresenter != boundPresenter || display != boundDisplay;
            // Clearing before the bindings are replaced lets the previously bound presenter clear
            // its own display.
            if (sourceChanged || winnerDiscontinuity || presenterChanged) Clear();
            selected = winner; selectedMap = winner == null ? null : winner.map; selectedFingerprint = selectedMap == null ? null : selectedMap.sourceFingerprint; ActiveSourceIndex = winnerIndex;
            SubtitleTranslationMap.Cue cue = null;
            // Paused playback shows no cue when showDuringPause is off.
            bool displayCue = winner != null && (showDuringPause || !winnerState.IsPaused);
            if (displayCue && selectedMap != null && selectedMap.TryGetCueAtTime(winnerState.TimeSeconds, out cue) && display != null)
            {
                SubtitleCueContext context = new SubtitleCueContext(winner.playbackClock, selectedMap, cue, winnerState.TimeSeconds);
                // The text is rewritten only for a new cue, changed source text or a pending
                // refresh; otherwise only the context below is updated.
                if (!HasVisibleCue || CurrentCue.MappedCue != cue || CurrentCue.SourceText != context.SourceText || refresh)
                {
                    // Clear raises CueChanged with default first when a cue was visible, so
                    // subscribers see the old cue end before the new one.
                    Clear();
                    boundPresenter = activePresenter; boundDisplay = display;
                    // Rich text is turned off so cue text is shown literally.
                    display.richText = false;
                    if (activePresenter != null) activePresenter.Present(display, context, context.SourceText);
                    else display.text = context.SourceText;
                    CurrentCue = context; HasVisibleCue = true;
                    if (CueChanged != null) CueChanged(context);
                }
                // Keeps CurrentCue's time current on every frame the same cue stays visible.
                CurrentCue = context;
            }
            else if ((!displayCue || !holdLastCueBetweenCues) || sourceChanged || winnerDiscontinuity) Clear();
            // A refresh request is consumed by exactly one frame.
            refresh = false;
            // The window opens only for a selected source with a map, not while paused if
            // hideWindowWhilePaused is set, and only with visible text if openOnlyWithSubtitleText
            // is set.
            UpdateWindow(winner != null && winner.map != null && (!hideWindowWhilePaused || !winnerState.IsPaused) && (!openOnlyWithSubtitleText || HasVisibleCue));
        }
        /// <summary>
        /// Raises CueChanged with default only when a cue was visible, so repeated clears stay
        /// silent.
        /// </summary>
        void Clear()
        {
            bool hadCue = HasVisibleCue;
            if (boundPresenter != null && boundDisplay != null) boundPresenter.Clear(boundDisplay);
            // The display that received the text is emptied, or the current display when nothing
            // is bound.
            if (boundDisplay != null) boundDisplay.text = string.Empty;
            else if (display != null) display.text = string.Empty;
            boundPresenter = null; boundDisplay = null;
            CurrentCue = default; HasVisibleCue = false;
            if (hadCue && CueChanged != null) CueChanged(default);
        }
        void UpdateWindow(bool visible, bool immediate = false)
        {
            // When the display is swapped, the old one gets its authored alpha back and the new
            // one's alpha is captured before it is faded.
            if (fadedDisplay != display)
            {
                if (fadedDisplay != null) fadedDisplay.alpha = authoredAlpha;
                fadedDisplay = display;
                authoredAlpha = display == null ? 1f : display.alpha;
            }
            if (subtitleWindow == null) return;
            // A manager on a world-space video is safely closed without disabling
            // its own script. If the window contains the manager or a registered
            // clock, never deactivate it from inside this callback.
            bool canToggleWindow = subtitleWindow != transform && !transform.IsChildOf(subtitleWindow);
            foreach (PlaybackBinding binding in playbackSources)
                if (binding != null && binding.playbackClock != null && binding.playbackClock.transform.IsChildOf(subtitleWindow)) canToggleWindow = false;
            // The window is activated before the fade so that it can fade in from 0.
            if (visible && !subtitleWindow.gameObject.activeSelf) subtitleWindow.gameObject.SetActive(true);
            if (windowCanvasGroup != null)
            {
                float target = visible ? 1f : 0f;
                // The alpha moves by unscaledDeltaTime / fadeDuration per frame. With 0.2 s that
                // is 5 per second, a full fade in 0.2 s even while time scale is 0.
                windowCanvasGroup.alpha = immediate || fadeDuration <= 0f ? target : Mathf.MoveTowards(windowCanvasGroup.alpha, target, Time.unscaledDeltaTime / fadeDuration);
                // The caption window never takes input or blocks raycasts.
                windowCanvasGroup.interactable = false; windowCanvasGroup.blocksRaycasts = false;
                // A UGUI text inside the window is already faded by the canvas group; any other
                // display is faded here, for example authored 0.8 × group 0.5 = 0.4.
                if (display != null && !(display is TextMeshProUGUI && display.transform.IsChildOf(subtitleWindow))) display.alpha = authoredAlpha * windowCanvasGroup.alpha;
                // The window stays active until the fade-out reaches 0.
                if (!visible && windowCanvasGroup.alpha > 0f) return;
            }
            // Deactivation is skipped when the window holds this manager or a registered clock.
            if (!visible && deactivateWindowWhenClosed && canToggleWindow) subtitleWindow.gameObject.SetActive(false);
        }
    }
}
