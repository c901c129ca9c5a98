/*
 * Shows one AI status panel out of several scene objects, picking it from the current activity,
 * the speaking actor, an optional agent name and two flags (hidden, player muted). Show, SetHidden
 * and SetPlayerMuted store their input and call Refresh, which recomputes every panel, label and
 * level bar visibility from the stored fields, so call order does not matter. SetLevel only
 * resizes the level bar and leaves showing or hiding it to Refresh. Parse turns a state string
 * into an AiActivity.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace BrabeMex.NewAI
{
    public class AiStatusView : MonoBehaviour
    {
        [SerializeField]
        private GameObject idle;
        [SerializeField]
        private GameObject listening;
        [SerializeField]
        private GameObject thinking;
        [SerializeField]
        private GameObject talking;
        [SerializeField]
        private GameObject muted;
        [SerializeField]
        private GameObject deafened;
        [SerializeField]
        private GameObject offline;
        [SerializeField]
        private RectTransform levelBar;
        [SerializeField]
        private float levelBarMaxWidth = 550f;
        [SerializeField]
        private TMP_Text listeningLabel;
        [SerializeField]
        private TMP_Text talkingLabel;
        [SerializeField]
        private TMP_Text thinkingLabel;
        [SerializeField]
        private bool specificTalkAndThink;
        /// <summary>
        /// the last state passed in; Refresh reads only these fields, so a flag change alone can
        /// redraw without the caller passing the activity again.
        /// </summary>
        private AiActivity activity;
        private int actor;
        private string agent;
        private bool playerMuted;
        private bool hidden;
        /// <summary>
        /// each translation is built on first use by the ??= below and reused afterwards.
        /// </summary>
        private VXRLTranslation listeningToAll;
        private VXRLTranslation listeningToYou;
        private VXRLTranslation listeningToOther;
        private VXRLTranslation thinkingAny;
        private VXRLTranslation thinkingNamed;
        private VXRLTranslation talkingAny;
        private VXRLTranslation talkingNamed;

        public void Show(AiActivity next, int actorNumber)
        {
            Show(next, actorNumber, null);
        }

        /// <summary>
        /// unlike the setters below, this always refreshes, even when nothing changed.
        /// </summary>
        public void Show(AiActivity next, int actorNumber, string agentName)
        {
            activity = next;
            actor = actorNumber;
            agent = agentName;
            Refresh();
        }

        /// <summary>
        /// returning early on an unchanged value skips a needless Refresh.
        /// </summary>
        public void SetHidden(bool value)
        {
            if (hidden == value)
                return;
            hidden = value;
            Refresh();
        }

        public void SetPlayerMuted(bool value)
        {
            if (playerMuted == value)
                return;
            playerMuted = value;
            Refresh();
        }

        public void SetLevel(float volume)
        {
            if (levelBar == null)
                return;

            var size = levelBar.sizeDelta;
            // volume at or below 0.001 counts as silence, and the rest is measured above that
            // floor.
            var voiceVolume = Mathf.Max(0f, volume - 0.001f);
            // this always works out to 0.019, the volume that fills the bar.
            var speaking = Mathf.Max(0.019f, 0.0001f);

            // for example volume 0.0105 gives 0.0095 / 0.019 = 0.5, so the width is halfway from 8
            // to 550, which is 279; anything from 0.020 up is clamped to the full width.
            size.x = volume <= 0.001f ? 8f : Mathf.Lerp(8f, levelBarMaxWidth, Mathf.Clamp01(voiceVolume / speaking));
            levelBar.sizeDelta = size;
        }

        private void Refresh()
        {
            // actor 0 means the AI hears everyone, not one person.
            var anyUserHeard = activity == AiActivity.Hearing && actor == 0;
            // a negative actor, being outside a Photon room, or the local player's own actor
            // number all count as hearing the local user.
            var localUserHeard = activity == AiActivity.Hearing && !anyUserHeard && (actor < 0 || !PhotonNetwork.InRoom || actor == AiLocalPlayer.ActorNumber);
            // with actor 0 and the player muted, both this muted panel and the listening panel are
            // active, since the listening panel is hidden only when the local user is heard.
            var playerMute = !hidden && playerMuted && (anyUserHeard || localUserHeard);
            var playerListening = !hidden && activity == AiActivity.Hearing && !(playerMuted && localUserHeard);
            SetActive(idle, !hidden && activity == AiActivity.Idle);
            SetActive(listening, playerListening);
            SetActive(thinking, !hidden && activity == AiActivity.Thinking);
            SetActive(talking, !hidden && activity == AiActivity.Talking);
            SetActive(muted, playerMute);
            SetActive(deafened, !hidden && activity == AiActivity.Deafened);
            SetActive(offline, !hidden && activity == AiActivity.Offline);

            // the label names who is heard: everyone, the local user, or another actor by the name
            // AiLocalPlayer.NameFor returns.
            if (playerListening && listeningLabel != null)
            {
                if (anyUserHeard)
                {
                    listeningToAll ??= new VXRLTranslation("ai_listening");
                    VXRLTranslationHandler.TranslateImmediate(listeningLabel, listeningToAll);
                }
                else if (localUserHeard)
                {
                    listeningToYou ??= new VXRLTranslation("ai_listening_you");
                    VXRLTranslationHandler.TranslateImmediate(listeningLabel, listeningToYou);
                }
                else
                {
                    listeningToOther ??= new VXRLTranslation("ai_listening_other");
                    VXRLTranslationHandler.TranslateImmediate(listeningLabel, listeningToOther.WithParameters(AiLocalPlayer.NameFor(actor)));
                }
            }

            // with this flag off, the thinking and talking labels keep whatever text they already
            // hold.
            if (specificTalkAndThink)
            {
                // a blank or whitespace agent name falls back to the generic wording.
                var named = !string.IsNullOrWhiteSpace(agent);

                if (activity == AiActivity.Thinking && thinkingLabel != null)
                {
                    if (named)
                    {
                        thinkingNamed ??= new VXRLTranslation("ai_thinking_specific");
                        VXRLTranslationHandler.TranslateImmediate(thinkingLabel, thinkingNamed.WithParameters(agent));
                    }
                    else
                    {
                        thinkingAny ??= new VXRLTranslation("ai_thinking");
                        VXRLTranslationHandler.TranslateImmediate(thinkingLabel, thinkingAny);
                    }
                }
                else if (activity == AiActivity.Talking && talkingLabel != null)
                {
                    if (named)
                    {
                        talkingNamed ??= new VXRLTranslation("ai_talking_specific");
                        VXRLTranslationHandler.TranslateImmediate(talkingLabel, talkingNamed.WithParameters(agent));
                    }
                    else
                    {
                        talkingAny ??= new VXRLTranslation("ai_talking");
                        VXRLTranslationHandler.TranslateImmediate(talkingLabel, talkingAny);
                    }
                }
            }

            if (levelBar != null)
            {
                // the level bar only shows the local user's own voice level.
                var show = playerListening && localUserHeard;
                levelBar.gameObject.SetActive(show);
            }
        }

        /// <summary>
        /// matching is exact and case-sensitive, so null or any unknown string gives Idle.
        /// </summary>
        public static AiActivity Parse(string state)
        {
            switch (state)
            {
                case "hearing":
                    return AiActivity.Hearing;
                case "thinking":
                    return AiActivity.Thinking;
                case "talking":
                    return AiActivity.Talking;
                case "deafened":
                    return AiActivity.Deafened;
                case "offline":
                    return AiActivity.Offline;
                default:
                    return AiActivity.Idle;
            }
        }

        private static void SetActive(GameObject target, bool active)
        {
            // null targets are ignored, and SetActive is called only when the state actually
            // changes.
            if (target != null && target.activeSelf != active)
                target.SetActive(active);
        }
    }
}
