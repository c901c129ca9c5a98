/*
 * Static, shared callback for task completion, taking a string argument.
 */
using UnityEngine;

namespace CYSAVO_HVAC
{
    public static class ModuleTaskEvent
    {
        public static System.Action<string> OnTaskCompleted;
    }
    
}
