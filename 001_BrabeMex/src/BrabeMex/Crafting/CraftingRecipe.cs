/*
 * A ScriptableObject asset, created from the Experiments/Recipe menu, that describes a recipe as
 * an ordered array of steps plus settings for what happens when it completes. Each step names the
 * tags and fluids it needs, the indicators and station tags it changes, how it treats incoming
 * objects, the prefabs it spawns and a lab report message. The type only holds data and runs no
 * logic of its own.
 */
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Serialization;
using BrabeMex.Fluids;
using BrabeMex.Misc;
using BrabeMex.Stations_and_Stands;

namespace BrabeMex.Crafting
{
    [CreateAssetMenu(fileName = "newCraftingRecipe", menuName = "Experiments/Recipe")]
    public sealed class CraftingRecipe : ScriptableObject
    {
        [Tooltip("The steps to take when crafting")]
        public CraftingStep[] steps;

        [Tooltip("The action taken when this recipe is complete")]
        public CompletionActions completionAction;

        [Tooltip(
            "If revert is enabled, the station will revert this recipe to a specific step. Any other in-progress recipes will be left alone.")]
        [Min(0)]
        [ShowIf("completionAction", CompletionActions.REVERT)]
        public int revertTo;

        [Tooltip("Upon completion of recipe, this string will be provided as custom data")]
        public string completionData;

        public Flaggable<int> completionObjective;

        /// <summary>
        /// FormerlySerializedAs lets Unity load values saved under the name disableFluidSystem into
        /// this field, and the same applies to disableFluidDrain below.
        /// </summary>
        [FormerlySerializedAs("disableFluidSystem")]
        public bool disableFluidFilling;

        [FormerlySerializedAs("disableFluidDrain")]
        public bool disableFluidEmptying;

        public enum CompletionActions
        {
            DISABLE,
            DESTROY,
            RESET,
            REVERT// Revert to a particular step
        }

        [System.Serializable]
        public sealed class CraftingStep
        {
            /// <summary>
            /// A step matches only when every listed tag is present, not just one of them.
            /// </summary>
            [Tooltip("The tags that can trigger this step. All tags must be present to satisfy this step")]
            public string[] tags;

            [Tooltip("These fluids must also be present to allow for the step to continue")]
            public FluidContainer.FluidAndMl[] fluidCheck;

            [Tooltip("The list of indicators to be toggled by the crafting station on this step")]
            public string[] indicatorList;

            public IncomingAction actionOnIncoming;

            [Tooltip("The prefabs to spawn upon completion of this step, leave blank for nothing. MUST be a prefab in the resources folder")]
            public GameObject[] thingsToCreate;

            [Tooltip("If this list is not empty, the station will alter the tags on the station object, removing and adding tags based on the list")]
            public string[] stationTags;

            public bool skipStepCompleteAction;

            public string labReportMessageOnStep;
            
            /// <summary>
            /// AllowNesting lets the ShowIf attribute work inside this nested serializable class;
            /// visibility depends on a member named ShowDirectory, and the default path is
            /// "ExperimentPrefabs/".
            /// </summary>
            [Space]
            [AllowNesting, ShowIf("ShowDirectory")]
            public string directoryToCreate = "ExperimentPrefabs/";
        }

        /// <summary>
        /// Chooses how a step treats an incoming object: NONE, RESET, CONSUME or STORE.
        /// </summary>
        public enum IncomingAction
        {
            NONE,
            RESET,
            CONSUME,
            STORE
        }
    }
}
