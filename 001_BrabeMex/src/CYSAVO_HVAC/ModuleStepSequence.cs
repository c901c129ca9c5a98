/*
 * Groups ModuleStep assets into one editor-created array asset.
 */
using UnityEngine;

namespace CYSAVO_HVAC
{
    [CreateAssetMenu(fileName = "New HVAC Module Task", menuName = "HVAC Modules/Module Step Sequence")]
    public class ModuleStepSequence : ScriptableObject
    {
        public ModuleStep[] steps;
    }
}
