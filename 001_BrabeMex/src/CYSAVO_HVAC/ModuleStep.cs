/*
 * Defines an editor-created data asset for one module step: a translation key, an audio clip, a
 * task id and three boolean flags.
 */
using UnityEngine;

namespace CYSAVO_HVAC
{
    [CreateAssetMenu(fileName = "New HVAC Module Task", menuName = "HVAC Modules/Module Step")]
    public class ModuleStep : ScriptableObject
    {
        public string stepTranslationKey;
        public AudioClip audioClip;
        public string taskId;
        public bool waitForCompletionOfTask;
        public bool triggerTask;
        public bool addsToLabReportAndObjectiveCompletion;
    }
}
