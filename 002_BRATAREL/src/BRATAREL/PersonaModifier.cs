using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

namespace BRATAREL
{
    /// <summary>
    /// Represents a custom persona with its own instructions
    /// </summary>
    public class PersonaModifier : MonoBehaviour
    {
        /// <summary>
        /// Identifier, display name and instruction text for one persona; all default to empty.
        /// </summary>
        public string personaId = ""; // Unique identifier for this persona
        public string personaName = ""; // Display name for this persona
        [TextArea(3, 10)]
        public string personaInstructions = ""; // Custom instructions for this persona
    }
}
