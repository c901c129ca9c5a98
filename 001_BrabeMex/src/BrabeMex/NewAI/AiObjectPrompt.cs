using Autohand;
using NaughtyAttributes;
using UnityEngine;
using BrabeMex.Misc;

namespace BrabeMex.NewAI
{
    /// <summary>Reacts to an object placed on a place point: asks the AI avatar about it and
    /// adds a transcript line. The object's spoken name comes from AiSpokenName.</summary>
    public class AiObjectPrompt : MonoBehaviour
    {
        [SerializeField] AiAvatar avatar;
        [SerializeField] PlacePointNetworked placePoint;
        [SerializeField] bool requireTag;
        [SerializeField, ShowIf(nameof(requireTag))] string requiredTag = "QueryObject";

        [TextArea(3, 8)]
        [SerializeField]
        string promptTemplate = "{username} just placed a {objectName} in front of you. Explain what it is and why it matters.";

        [SerializeField] int minWords = 50;
        [SerializeField] int maxWords = 120;
        [SerializeField] string transcriptKey = "ai_object_prompt_default";

        Grabbable locked;
        bool lockedWasGrabbable;
        VXRLTranslation transcriptTranslation;

        void OnEnable()
        {
            if (placePoint != null) placePoint.OnPlaceLocalWithRefs.AddListener(OnPlaced);
            if (transcriptTranslation == null) transcriptTranslation = new VXRLTranslation(transcriptKey);
        }

        void OnDisable()
        {
            if (placePoint != null) placePoint.OnPlaceLocalWithRefs.RemoveListener(OnPlaced);
            Unlock();
        }

        // While the avatar is thinking or talking, the placed object cannot be grabbed. The lock
        // is re-asserted every frame; the object's original grabbability is restored on unlock.
        void LateUpdate()
        {
            Grabbable current = avatar != null &&
                (avatar.Activity == AiActivity.Thinking || avatar.Activity == AiActivity.Talking) &&
                placePoint != null
                ? placePoint.placedObject
                : null;
            // When the placed object changes or the avatar goes idle, the previous object gets its
            // saved grabbability back before a new one is tracked.
            if (current != locked)
            {
                Unlock();
                if (current != null) { locked = current; lockedWasGrabbable = current.isGrabbable; }
            }
            // Nothing to do when the object is already not grabbable, which leaves the saved flag
            // as it was taken.
            if (locked == null || !locked.isGrabbable) return;
            // Reaching here means the object is grabbable now, so that is the state to restore,
            // even if something else re-enabled it after locking.
            lockedWasGrabbable = true;
            locked.isGrabbable = false;
        }

        void Unlock()
        {
            if (locked != null) locked.isGrabbable = lockedWasGrabbable;
            locked = null;
        }

        public void OnPlaced(PlacePoint point, Grabbable grabbable)
        {
            if (grabbable == null) return;
            TalkAbout(grabbable.gameObject, AiLocalPlayer.NameFor(AiLocalPlayer.SpeakerId));
        }

        /// <summary>Ask about an object — placed, grabbed, whatever the caller decides.</summary>
        public void TalkAbout(GameObject target, string username)
        {
            if (avatar == null || target == null) return;
            // Prompts the avatar cannot take right now are dropped, not queued.
            if (!avatar.CanAcceptPrompt) return;
            if (requireTag && !target.IsTaggedAs(requiredTag)) return;

            VXRLTranslation objectTranslation = AiSpokenName.Of(target);
            string objectName = VXRLTranslationHandler.Translate(objectTranslation);

            string prompt = Fill(promptTemplate, objectName, username);
            // The word range is appended after the template, so templates need not mention it.
            prompt += " Keep the reply above " + minWords + " words and under " + maxWords + " words.";

            // The transcript line uses the same object name translation as the prompt.
            string transcript = VXRLTranslationHandler.Translate(
                transcriptTranslation.WithParameters((VXRLTranslation)username, (VXRLTranslation)avatar.DisplayName, objectTranslation));
            // A blank transcript passes null so no empty line is shown.
            avatar.SubmitPrompt(prompt, string.IsNullOrWhiteSpace(transcript) ? null : AiTranscriptLine.Highlight(transcript));
        }

        string Fill(string template, string objectName, string username)
        {
            // A null template yields an empty string; placeholders missing from the template are
            // left alone.
            return (template ?? string.Empty)
                .Replace("{objectName}", objectName)
                .Replace("{username}", username)
                .Replace("{avatarName}", avatar.DisplayName);
        }
    }
}
