/*
 * ScriptableObject asset describing one NPC: identity, descriptive texts and a list of dialog
 * option groups. The text getters turn each description into a translation keyed by the asset's
 * localization id, or into plain text when that id is empty. OnEnable indexes the groups by label
 * and each group's options by lowercased user action name, then copies the asset name into
 * internalName. Lookups through these maps rely on OnEnable having run.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using UnityEngine.Serialization;

namespace BrabeMex.MassCasualty
{
    [CreateAssetMenu(fileName = "npcDialog", menuName = "BrabeMex/Mass Casualty/New NPC Dialog")]
    public class NPCDialog : ScriptableObject
    {
        public string internalName;
        public string firstName;
        public string lastName;
        public int age;
        [FormerlySerializedAs("injuryDescription")] public string description;
        [TextArea(4, 4)]
        public string symptomsDesc;
        [TextArea(4, 4)]
        public string medicalHistoryDesc;
        public string voice;

        public string LocalizationId => localizationId;
        [SerializeField][HideInInspector] private string localizationId;

        public string GetDescriptionTranslationKey()
        {
            return BuildNpcTranslationKey("description");
        }

        public string GetSymptomsTranslationKey()
        {
            return BuildNpcTranslationKey("symptoms");
        }

        public string GetMedicalHistoryTranslationKey()
        {
            return BuildNpcTranslationKey("medical_history");
        }

        public VXRLTranslation GetDescriptionTranslation()
        {
            return CreateTranslationOrPlainText(GetDescriptionTranslationKey(), description);
        }

        public VXRLTranslation GetSymptomsTranslation()
        {
            return CreateTranslationOrPlainText(GetSymptomsTranslationKey(), symptomsDesc);
        }

        public VXRLTranslation GetMedicalHistoryTranslation()
        {
            return CreateTranslationOrPlainText(GetMedicalHistoryTranslationKey(), medicalHistoryDesc);
        }

        /// <summary>
        /// A null option yields empty plain text. Otherwise the option builds its key from this
        /// asset's id and its own.
        /// </summary>
        public VXRLTranslation GetResponseTranslation(DialogOption option)
        {
            if (option == null)
            {
                return VXRLTranslation.AsPlainText(string.Empty);
            }

            return option.GetResponseTranslation(this);
        }

        /// <summary>
        /// For example, id "npc1" and suffix "symptoms" give mass_casualty_npc_npc1_symptoms. An
        /// empty id gives an empty key, which means plain text is used.
        /// </summary>
        private string BuildNpcTranslationKey(string suffix)
        {
            if (string.IsNullOrEmpty(localizationId))
            {
                return string.Empty;
            }

            return "mass_casualty_npc_" + localizationId + "_" + suffix;
        }

        /// <summary>
        /// A null fallback becomes empty. A non-empty key yields a keyed translation carrying that
        /// fallback; otherwise the result is plain text.
        /// </summary>
        private static VXRLTranslation CreateTranslationOrPlainText(string key, string fallbackText)
        {
            if (fallbackText == null)
            {
                fallbackText = string.Empty;
            }

            if (!string.IsNullOrEmpty(key))
            {
                return new VXRLTranslation(key)
                {
                    FallbackText = fallbackText,
                };
            }

            return VXRLTranslation.AsPlainText(fallbackText);
        }

        /// <summary>
        /// This is the list of dialogOptionGroups to be selected from
        /// These dialogOptionGroups define what the player can say to this NPC and how the NPC should respond
        /// </summary>
        [FormerlySerializedAs("victimStates")] public List<DialogOptionGroup> dialogOptionGroups = new List<DialogOptionGroup>();

        /// <summary>
        /// dialogue mapped by victim dialogOptionGroup
        /// Key => victim state name
        /// Value => victimState
        /// </summary>
        [FormerlySerializedAs("victimStateMap")]
        public Dictionary<string, DialogOptionGroup> dialogOptionGroupsMap;

        public void OnEnable()
        {
            // Both maps are rebuilt from scratch on each enable. Dictionary.Add throws on a
            // duplicate or null group label, and on two options in one group whose action names
            // match ignoring case. An option with a null userAction also fails here.
            dialogOptionGroupsMap = new Dictionary<string, DialogOptionGroup>();
            foreach (DialogOptionGroup victimState in dialogOptionGroups)
            {
                dialogOptionGroupsMap.Add(victimState.label, victimState);
                victimState.victimDialogMap = new Dictionary<string, DialogOption>();
                foreach (DialogOption victimDialog in victimState.victimDialogs)
                {
                    // Keys are lowercased, so an action named "CheckPulse" is stored under
                    // "checkpulse".
                    victimState.victimDialogMap.Add(victimDialog.userAction.name.ToLower(), victimDialog);
                }
            }

            // internalName is overwritten with the asset name every time, so any value typed into
            // the inspector is replaced.
            internalName = name;
        }
    }
}
