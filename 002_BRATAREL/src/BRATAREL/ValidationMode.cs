using UnityEngine;

namespace BRATAREL
{ 
    /// <summary>
    /// The numbers are set by hand, so stored values stay valid if members are reordered. None
    /// always succeeds; the other modes run the checks in their summaries.
    /// </summary>
    public enum ValidationMode 
    {
        /// <summary>
        /// No validation - always succeed
        /// </summary>
        None = 0,
        
        /// <summary>
        /// Confirm tool executed, user response was yes/no classification
        /// </summary>
        YesNoClassification = 1,
        
        /// <summary>
        /// Verify user response was an actual answer (not a reprompt request)
        /// </summary>
        AnswerValidation = 2,
        
        /// <summary>
        /// Custom validation logic specific to the tool
        /// </summary>
        CustomLogic = 3
    }
} 
