/*
 * Serializable dialog entry for an NPC: the user action that selects it, response text and clip,
 * and flags for repeating, action order and alternative actions. The response is resolved through
 * a translation key built from the owning NPCDialog's id and this option's id. When either id is
 * empty, the raw response text is used instead. Activate and Deactivate toggle the linked button
 * object when one is assigned.
 */
using System;
using System.Collections.Generic;
using BrabeMex.GlobalVariables;
using UnityEngine.Serialization;
using NaughtyAttributes;
using UnityEngine;

namespace BrabeMex.MassCasualty
{
    [Serializable]
    public class DialogOption
    {
        public enum Type
        {
            Dialog,
            Action,
            Transport
        }

        public Type type;
        public UserAction userAction;
        public bool available = true;

        [TextArea(2, 4)]
        public string response = "";


        public string LocalizationId => localizationId;
        [SerializeField][HideInInspector] private string localizationId;

        /// <summary>
        /// Returns empty if the owner or either id is missing. Otherwise, owner id "npc1" and
        /// option id "q1" give mass_casualty_npc_npc1_dialog_q1_response.
        /// </summary>
        public string GetResponseTranslationKey(NPCDialog owner)
        {
            if (owner == null || string.IsNullOrEmpty(owner.LocalizationId) || string.IsNullOrEmpty(localizationId))
            {
                return string.Empty;
            }

            return "mass_casualty_npc_" + owner.LocalizationId + "_dialog_" + localizationId + "_response";
        }

        public VXRLTranslation GetResponseTranslation(NPCDialog owner)
        {
            var translationKey = GetResponseTranslationKey(owner);
            // A null response becomes empty, so the fallback text handed on is never null.
            var fallbackText = response ?? string.Empty;
            if (!string.IsNullOrEmpty(translationKey))
            {
                return new VXRLTranslation(translationKey)
                {
                    FallbackText = fallbackText,
                };
            }

            return VXRLTranslation.AsPlainText(fallbackText);
        }

        public List<string> activateOnCall = new List<string>();

        public List<string> deactivateOnCall = new List<string>();

        /// <summary>
        /// Activate and Deactivate do nothing while this is null.
        /// </summary>
        [HideInInspector]
        public CallaTixDialogButton button;
        public bool hasButton = true;
        public bool repeatable;
        /// <summary>
        /// FormerlySerializedAs makes data saved under the former field name load into this field.
        /// </summary>
        [FormerlySerializedAs("doActionAfterDialog")] public bool doActionBeforeDialog = true;
        public bool ignoreAction;
        public bool doADifferentAction;
        [ShowIf("doADifferentAction")] public string alternativeActionKey;
        public AudioClip responseClip;

        public void Activate()
        {
            if (button != null) button.gameObject.SetActive(true);
        }
        
        public void Deactivate()
        {
            if (button != null) button.gameObject.SetActive(false);
        }
    }
}
