/*
 * Runs a networked crafting station that matches uses against per-recipe step trackers. A use
 * comes from an object entering its trigger, from activating an object, or from a tag list passed
 * in code. Each matching step advances, toggles indicators, merges data, spawns products and acts
 * on the incoming object. Every use goes out as a "use_crafting_station" telegram to all clients,
 * so each client advances the same trackers, while only the master client spawns, destroys, stores
 * or forwards data. Recipe progress, indicator states, the shared data dictionary and stored
 * objects are restored by Reset and sent to late joiners through the request and sync telegrams.
 * Start must fill the indicator lookup and initial states before Reset compares against them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autohand;
using Estrada;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;
using BrabeMex.Data_Providers;
using BrabeMex.Experiments;
using BrabeMex.Fluids;
using BrabeMex.Misc;
using BrabeMex.Misc.Tags;
using BrabeMex.Temperature;

namespace BrabeMex.Crafting
{
    /// <summary>
    /// Needs a collider for the trigger that feeds OnTriggerEnter, a PhotonView that carries every
    /// telegram and the enabled flag, and a Tags component that Start fetches and Reset restores.
    /// </summary>
    [RequireComponent(typeof(Collider))]
    [RequireComponent(typeof(PhotonView))]
    [RequireComponent(typeof(Tags))]
    public sealed class CraftingStation : MonoBehaviourPunCallbacks, IPunObservable, IActivationReceiver, ITempReceiver, ICraftingResetReceiver, ILazyTelegram, IPunInstantiateMagicCallback, IInit
    {
        #region Fields and properties
        
#pragma warning disable CS0108, CS0114
        /// <summary>
        /// Each log category is its own bit so the inspector filter can combine them; for example
        /// RECIPE | STORE is 1 + 8 = 9 and shows only those two kinds of message.
        /// </summary>
        [Flags]
        private enum CraftingLogType
        {
            RECIPE = 1 << 0,
            CRAFTING = 1 << 1,
            RESET = 1 << 2,
            STORE = 1 << 3,
            DATA = 1 << 4,
            PHYSICS = 1 << 5
        }
        
        [Header("Crafting")]
        public Transform spawnPos;
        /// <summary>
        /// Trackers for these recipes are never dropped on a mismatch or on completion; their Index
        /// counts within this list, and Awake does not preregister their products.
        /// </summary>
        [SerializeField] private List<CraftingRecipe> globalRecipes;
        /// <summary>
        /// Trackers for these recipes are dropped from the running set once they finish or fail a
        /// tag check, until the next reset; Awake registers their products with the prefab pool.
        /// </summary>
        [SerializeField] private List<CraftingRecipe> craftableRecipes;
        /// <summary>
        /// Order matters: Start stores initial states by this index, the sync telegrams send
        /// indicator states in the same order, and the reset methods walk it by index.
        /// </summary>
        [SerializeField] private List<Indicator> indicators;
        
        /// <summary>
        /// Shared key/value data handed to every data receiver; filled from providers, external
        /// calls and temperature, cleared on reset and replaced wholesale by a sync.
        /// </summary>
        private readonly Dictionary<string, object> _dataStorage = new();

        [Tooltip("Every spawned product will receive stored data. Any object on this list will also receive stored data.")]
        [SerializeField] private GameObject[] customReceivers;
        /// <summary>
        /// Filled once in Start from this object and the custom receiver objects; receivers added
        /// later are not picked up.
        /// </summary>
        private readonly List<ICraftingDataReceiver> _receivers = new();
        /// <summary>
        /// Lookup by key built in Start; crafting reaches indicators only through this dictionary.
        /// </summary>
        private readonly Dictionary<string, Indicator> _indicators = new();
        
        /// <summary>
        /// Inspector entry for one indicator; DoCraftingRPC flips its GameObject when an advanced
        /// step lists its key, and the reset methods return it to the state it had when Start ran.
        /// </summary>
        [Serializable]
        public class Indicator
        {
            // Key to identify this indicator
            public string key;
            // GameObject to toggle
            public GameObject value;
            // UnityEvent to trigger when the indicator is toggled on
            public UnityEvent<GameObject> onIndicatorToggle;
            // UnityEvent to trigger when the indicator is toggled off
            public UnityEvent<GameObject> onIndicatorToggleOff;
            // Whether the indicator should reset with fluids
            public bool resetWithFluids;
        }

        /// <summary>
        /// Progress of one recipe: StepsDone is the index of the next step to check, and Index is
        /// the recipe's position in globalRecipes or craftableRecipes depending on Global. Index,
        /// StepsDone and Global are what the sync telegram sends.
        /// </summary>
        private class RecipeTracker
        {
            public CraftingRecipe Recipe;
            public int StepsDone;
            public int Index;
            public bool Global;
        }

        /// <summary>
        /// onStep fires when a use advances steps without finishing a recipe, and for REVERT
        /// completions; onRecipe fires for the other completion actions.
        /// </summary>
        [Header("Events")]
        public UnityEvent onStep;
        public UnityEvent onRecipe;

        /// <summary>
        /// Read every frame by Update, so changing it in the inspector at runtime changes which log
        /// categories appear.
        /// </summary>
        [Header("Debug")]
        [SerializeField] private CraftingLogType logFilter;

        private Tags _tags;
        
        /// <summary>
        /// Running trackers; DoCraftingRPC may replace the whole list with a filtered copy, so a
        /// reference held across a crafting call can go stale.
        /// </summary>
        private List<RecipeTracker> _currentRecipes = new();
        /// <summary>
        /// Objects hidden inside the station, grouped by the indicator key they were stored under;
        /// UnStore and the indicator reset return them to the world.
        /// </summary>
        private readonly Dictionary<string, List<IncomingInStorage>> _incomingStorage = new();
        /// <summary>
        /// Snapshot of the storage taken at the last indicator reset, so GetStorage can still
        /// answer for objects that were just released.
        /// </summary>
        private Dictionary<string, List<IncomingInStorage>> _previouslyStored = new();
        /// <summary>
        /// A stored object together with the parent it gets back when unstored.
        /// </summary>
        private struct IncomingInStorage
        {
            public GameObject Obj;
            public Transform OldParent;
        }
        
        /// <summary>
        /// Both are optional: without a fluid container every fluid check passes, and without a
        /// temperature handler no temperature is written into the data.
        /// </summary>
        private FluidContainer _fluidContainer;
        private NetworkedTempHandler _tempHandler;
        /// <summary>
        /// Net count of indicators differing from their initial state; ResetIndicatorsWithFluid
        /// only triggers a full reset when this is zero or below.
        /// </summary>
        private int _activeIndicators;

        /// <summary>
        /// Active state of each indicator's GameObject when Start ran, indexed like indicators; an
        /// indicator without a GameObject stays false.
        /// </summary>
        private bool[] _initialIndicatorStates;
        /// <summary>
        /// Still false during the Reset that Start runs, so fluids are only reset on later resets.
        /// </summary>
        private bool _initialStart;
#pragma warning restore CS0108, CS0114
        #endregion
        #region Events
        /// <summary>
        /// Created in Start; every method except Update logs through the null-conditional operator,
        /// so logging does nothing before the logger exists.
        /// </summary>
        private FilteredLogger<CraftingLogType> _logger;
        
        private void Update()
        {
            // Applying the filter every frame makes runtime edits of logFilter take effect at
            // once.
            _logger.SetFilter(logFilter);
        }
        
        /// <summary>
        /// Components and lookups are filled first because the closing Reset reads the indicators,
        /// their initial states, the tags and the fluid container.
        /// </summary>
        private void Start()
        {
            _logger = new FilteredLogger<CraftingLogType>("Crafting System", this);
            
            // With no spawn point set, products and unstored objects appear at the station's own
            // transform.
            if (!spawnPos)
            {
                spawnPos = transform;
            }
            
            _fluidContainer = GetComponent<FluidContainer>();
            _tempHandler = GetComponent<NetworkedTempHandler>();
            _tags = GetComponent<Tags>();
            _initialIndicatorStates = new bool[indicators.Count];

            // Receivers on the station itself and on every custom receiver object are collected
            // into one list that the master feeds on each use.
            foreach (var receiver in gameObject.GetComponents<ICraftingDataReceiver>())
            {
                _receivers.Add(receiver);
            }
            foreach (var receiver in customReceivers)
            {
                foreach (var craftingDataReceiver in receiver.GetComponents<ICraftingDataReceiver>())
                {
                    _receivers.Add(craftingDataReceiver);
                }
            }

            for (var i = 0; i < indicators.Count; i++)
            {
                var indicator = indicators[i];
                var key = indicator.key;
                // TryAdd keeps the first indicator for a key. A later duplicate still sits in the
                // indicators list and is still reset by index, but crafting can only reach the
                // first one.
                if (!_indicators.TryAdd(key, indicator))
                {
                    Debug.LogError("Multiple indicators with the same name is no longer supported\n" + gameObject.name);
                }

                // Indicators without a GameObject keep a false initial state.
                if (indicator.value)
                {
                    _initialIndicatorStates[i] = indicator.value.activeSelf;
                }
            }
            
            // Runs with _initialStart still false, so the fluid container is left untouched on
            // this first pass.
            Reset();

            if (!_initialStart)
            {
                _initialStart = true;
            }
        }
        
        /// <summary>
        /// Restores the start state. Trackers are rebuilt from both recipe lists, fluids and
        /// fluid-bound indicators are reset after the first start, stored objects are released,
        /// indicators are set back, tags are reset, data is cleared and crafting is re-enabled.
        /// Outside play mode it does nothing.
        /// </summary>
        public void Reset()
        {
            if (!Application.isPlaying) return;
            
            _logger?.Log("Resetting crafting station " + gameObject.name, CraftingLogType.RESET);
            
            ResetRecipes();
            // ResetIndicatorsWithFluid may call Reset again once the fluid is empty. That inner
            // pass finds every fluid-bound indicator back at its initial state, resets none, and
            // so stops there.
            if (_initialStart && _fluidContainer)
            {
                _fluidContainer.Reset();
                ResetIndicatorsWithFluid();
            }
            // Cleared here, then replaced inside ResetIndicators by a copy of the storage taken
            // before anything is unstored.
            _previouslyStored.Clear();
            ResetIndicators();

            _tags.Reset();
            
            // Data and storage are cleared only after the indicators, because ResetIndicators
            // still needs the storage entries to release the objects.
            _dataStorage.Clear();
            _incomingStorage.Clear();
            
            // Aka "re-enable crafting"
            enabled = true;
        }

        /// <summary>
        /// Craftable trackers come first and global ones after, each Index counting from zero
        /// within its own list. For two craftable and one global recipe the trackers are (0,
        /// false), (1, false), (0, true).
        /// </summary>
        private void ResetRecipes()
        {
            _logger?.Log("Resetting recipes for " + gameObject.name, CraftingLogType.RESET);
            
            _currentRecipes.Clear();
            for(var i = 0; i < craftableRecipes.Count; i++)
            {
                var recipe = craftableRecipes[i];
                _currentRecipes.Add(new RecipeTracker { Recipe = recipe, StepsDone = 0, Index = i, Global = false });
            }
            for (var i = 0; i < globalRecipes.Count; i++)
            {
                var recipe = globalRecipes[i];
                _currentRecipes.Add(new RecipeTracker { Recipe = recipe, StepsDone = 0, Index = i, Global = true});
            }
        }
        
        /// <summary>
        /// Every indicator whose GameObject differs from its initial state is set back and fires
        /// the matching event with a null argument. Every indicator key is unstored whether it was
        /// toggled or not, and the active count goes to zero.
        /// </summary>
        private void ResetIndicators()
        {
            _logger?.Log("Resetting indicators for " + gameObject.name, CraftingLogType.RESET);
            
            // The copy shares the stored lists, so GetStorage can still list the objects after
            // UnStore removes their keys below.
            _previouslyStored = new Dictionary<string, List<IncomingInStorage>>(_incomingStorage);
            for (var i = 0; i < indicators.Count; i++)
            {
                var indicatorValue = indicators[i].value;
                if (indicatorValue && indicatorValue.activeSelf != _initialIndicatorStates[i])
                {
                    indicatorValue.SetActive(_initialIndicatorStates[i]);
                    
                    if (indicatorValue.activeSelf) indicators[i].onIndicatorToggle.Invoke(null);
                    else indicators[i].onIndicatorToggleOff.Invoke(null);
                }
                UnStore(indicators[i].key);
            }
            _activeIndicators = 0;
        }
        
        /// <summary>
        /// Sets back only toggled indicators marked resetWithFluids, releasing their stored objects
        /// and lowering the active count for each. When at least one was reset, no toggled
        /// indicators remain and the container holds exactly 0 ml, the whole station resets. The
        /// container's fluid amount is read only in that case, so a fluid container is needed once
        /// any indicator is reset.
        /// </summary>
        public void ResetIndicatorsWithFluid()
        {
            _logger?.Log("Resetting indicators with fluid for " + gameObject.name, CraftingLogType.RESET);
            
            var resetCount = 0;
            for (var i = 0; i < indicators.Count; i++)
            {
                if (!indicators[i].resetWithFluids) continue;
                
                var indicatorValue = indicators[i].value;
                if (indicatorValue && indicatorValue.activeSelf != _initialIndicatorStates[i])
                {
                    indicatorValue.SetActive(_initialIndicatorStates[i]);
                    
                    if (indicatorValue.activeSelf) indicators[i].onIndicatorToggle.Invoke(null);
                    else indicators[i].onIndicatorToggleOff.Invoke(null);
                    
                    UnStore(indicators[i].key);
                    _activeIndicators--;
                    resetCount++;
                }
            }

            if (resetCount > 0 && _activeIndicators <= 0 && _fluidContainer.FluidMl() == 0f)
            {
                Reset();
            }
        }

        /// <summary>
        /// Lets code drive a use without a physical object. -1000 is the id DoCraftingRPC reads as
        /// having no object, and the given tags are matched as text instead. Only the master sends,
        /// and only while crafting is enabled.
        /// </summary>
        public void TryRecipeViaCode(params string[] tags)
        {
            if (!enabled || !PhotonNetwork.IsMasterClient) return;
            
            photonView.SendTelegram("use_crafting_station", RpcTarget.All, -1000, tags);
        } 
        #endregion
        #region Storage
        /// <summary>
        /// Runs on every client. It resolves the object by view id and records it under the key
        /// with the parent read from its Grabbable. It then makes any hands let go, parents the
        /// object under the station and hides it. A view id that no longer resolves is ignored; the
        /// object needs a Grabbable component.
        /// </summary>
        private void StoreRPC(string key, int interactionId)
        {
            var interactionView = PhotonNetwork.GetPhotonView(interactionId);
            if (!interactionView) return;
            
            var interaction = interactionView.gameObject;
            IncomingInStorage storageData = new()
            {
                Obj = interaction,
                OldParent = interaction.GetComponent<Grabbable>().originalParent
            };
            // Several objects can share one key; they are appended and released together.
            if (_incomingStorage.TryGetValue(key, out var list))
            {
                list.Add(storageData);
            }
            else
            {
                _incomingStorage.Add(key, new List<IncomingInStorage> { storageData });
            }

            interaction.GetComponent<Grabbable>().HandsRelease();
            interaction.transform.parent = transform; 
            interaction.SetActive(false);
            
            _logger?.Log("Stored " + interaction.name + " into " + gameObject.name + " with key " + key, CraftingLogType.STORE);

        }
        
        /// <summary>
        /// Releases every object stored under the key: shows it, gives it back its recorded parent
        /// and places it at the spawn point, then drops the key. An unknown key does nothing.
        /// </summary>
        private void UnStore(string key)
        {
            if (!_incomingStorage.TryGetValue(key, out var storedObjects)) return;
            
            foreach (var storedObject in storedObjects)
            {
                // spawn back outside the crafting station
                var obj = storedObject.Obj;
                obj.SetActive(true);
                
                // Set parent of object back to the original 
                obj.transform.parent = storedObject.OldParent;
                
                // Spawn the object inside the crafting with its own offset
                obj.transform.SetPositionAndRotation(spawnPos.position, spawnPos.rotation); 
            }
            
            _incomingStorage.Remove(key);
            
            _logger?.Log("Unstored " + storedObjects.Count + " objects from " + gameObject.name + " with key " + key, CraftingLogType.STORE);
        }
        
        /// <summary>
        /// Checks the live storage first and falls back to the snapshot from the last indicator
        /// reset. Returns a new array of the objects, or null when the key is in neither.
        /// </summary>
        public IEnumerable<GameObject> GetStorage(string key)
        {
            if (_incomingStorage.TryGetValue(key, out var stored))
            {
                return stored.Select(s => s.Obj).ToArray();
            }
            
            return _previouslyStored.TryGetValue(key, out var previouslyStored) ? previouslyStored.Select(s => s.Obj).ToArray() : null;
        }
        #endregion
        #region Data
        /// <summary>
        /// Overwrites any existing value for the key; it reaches receivers on the next use and is
        /// lost on reset or sync.
        /// </summary>
        public void AcceptExternalData(string key, object value)
        {
            _logger?.Log($"Received external data for {key} with value {value}", CraftingLogType.DATA);
            
            _dataStorage[key] = value;
        }
        
        /// <summary>
        /// Returns null for a key that was never stored.
        /// </summary>
        public object GetInternalData(string key)
        {
            _logger?.Log($"Providing internal data for {key}", CraftingLogType.DATA);
            return _dataStorage.GetValueOrDefault(key);
        }
        #endregion
        #region Crafting
        /// <summary>
        /// Handles one use on every client. Each running tracker whose next step matches the tags
        /// and fluids advances one step, and non-global trackers that are finished or fail the tag
        /// check are dropped. If any step advanced, data is gathered, indicators toggle, and the
        /// master spawns products and handles the incoming object. Then step events and reports
        /// fire, and the first finished recipe runs its completion action.
        /// </summary>
        private void DoCraftingRPC(int interactionId, string[] tagsViaCode)
        {
            _logger?.Log($"Started crafting on {gameObject.name}", CraftingLogType.CRAFTING);
            
            // -1000 marks a use from TryRecipeViaCode; any other id must resolve to a PhotonView.
            var interaction = interactionId == -1000 ? null : PhotonNetwork.GetPhotonView(interactionId).gameObject;
            // After a DISABLE completion the station ignores every use until Reset re-enables it.
            if (!enabled)
            {
                _logger?.Log($"Crafting station {gameObject.name} is not enabled", CraftingLogType.CRAFTING);
                return;
            }
            
            // Objects must carry the Unity tag "Crafting"; code-driven uses skip this check.
            if (interaction != null && !interaction.CompareTag("Crafting"))
            {
                _logger?.Log($"Interaction {interaction.name} is not tagged as crafting", CraftingLogType.CRAFTING);
                return;
            }
                
            // for each recipe, check which one is eligible 
            List<CraftingRecipe.CraftingStep> craftingSteps = new();
            // Iterate over a copy of the list in the case we will need to remove elements from the original list
            var remainingRecipes = new List<RecipeTracker>().Concat(_currentRecipes).ToList();
            
            // Trackers are changed in place while walking the live list; only removals go through
            // the copy.
            foreach (var currentRecipe in _currentRecipes)
            {
                if (!currentRecipe.Recipe)
                {
                    _logger?.Log($"Recipe {currentRecipe.Index} in {gameObject.name} is null", CraftingLogType.RECIPE);
                    continue;
                }
                
                // Loops the recipe if its "cycled"
                if (currentRecipe.Recipe.completionAction == CraftingRecipe.CompletionActions.REVERT 
                    && currentRecipe.StepsDone > currentRecipe.Recipe.steps.Length - 1)
                {
                    // A REVERT recipe that ran past its last step jumps back before matching; with
                    // four steps and revertTo 1, StepsDone 4 becomes 1.
                    currentRecipe.StepsDone = currentRecipe.Recipe.revertTo;
                }
                
                // StepsDone equal to the step count means every step is done and nothing is left
                // to match.
                var recipeDone = currentRecipe.Recipe.steps.Length <= currentRecipe.StepsDone;
                // if any of the step tags match and one of those is not "!" identical, its available. If the step also has no tags, its also available
                var tagMatches = recipeDone || currentRecipe.Recipe.steps[currentRecipe.StepsDone].tags is null
                                 || currentRecipe.Recipe.steps[currentRecipe.StepsDone].tags.All(
                                     stepTag =>
                                         {
                                             // All needs every tag to pass, so a single null tag
                                             // fails the step, while an empty or null tag array
                                             // matches anything.
                                             if (stepTag is null) return false;
                                             
                                             // With an object, each tag is checked on it. From
                                             // code, a plain tag must be in the passed list and
                                             // "!x" requires x to be absent. Example: step tags
                                             // {"heat", "!stir"} match code tags {"heat"} but not
                                             // {"heat", "stir"}.
                                             return interaction ? interaction.IsTaggedAs(stepTag) : stepTag[0] != '!' ? tagsViaCode.Contains(stepTag) : !tagsViaCode.Contains(stepTag[1..]);
                                         });
                // if fluidContainer exists, check if the fluid matches the meter
                var fluidChecksOrNoFluidContainer = recipeDone ? null : currentRecipe.Recipe.steps[currentRecipe.StepsDone].fluidCheck;
                // Without a fluid container fluids always match. With one, a null check array
                // fails the step, which includes every finished recipe, and an empty array passes.
                // Otherwise the checks run in order and the remaining ones are skipped after the
                // first failure.
                var fluidMatches = !_fluidContainer ||( _fluidContainer && fluidChecksOrNoFluidContainer is not null);
                if (_fluidContainer && fluidMatches)
                {
                    foreach (var fluidCheck in fluidChecksOrNoFluidContainer)
                    {
                        if (fluidMatches)
                        {
                            fluidMatches = _fluidContainer.CheckForKey(fluidCheck.fluidName, fluidCheck.fluidMl, out _);
                        }
                    }
                }

                if (recipeDone || !tagMatches || !fluidMatches)
                {
                    // If recipe steps are completed or don't match the tags, remove the recipe
                    // In the case of a recipe completing from the complete action,
                    // it will have already been removed and will continue to be ignored here
                    if (!currentRecipe.Global)
                    {
                        // A fluid mismatch alone keeps the tracker, so the same step can match on
                        // a later use once the fluid is right; global trackers are never dropped.
                        if (recipeDone || !tagMatches)
                        {
                            remainingRecipes.Remove(currentRecipe);
                        }
                    }

                    if (recipeDone)
                    {
                        _logger?.Log($"Recipe {currentRecipe.Recipe.name} in {gameObject.name} has already completed", CraftingLogType.RECIPE);
                    }

                    if (!tagMatches)
                    {
                        _logger?.Log($"Recipe {currentRecipe.Recipe.name} in {gameObject.name} does not match tags", CraftingLogType.RECIPE);
                    }

                    if (!fluidMatches)
                    {
                        _logger?.Log($"Recipe {currentRecipe.Recipe.name} in {gameObject.name} does not match fluids", CraftingLogType.RECIPE);
                    }
                    
                    continue;
                }
                
                // Else complete the "step" 
                var step = currentRecipe.Recipe.steps[currentRecipe.StepsDone];

                craftingSteps.Add(step);
                // The step is recorded for this use and the tracker advances; completion is only
                // acted on after every tracker was checked.
                currentRecipe.StepsDone++;

                // A step can change the station's own tags; a null or empty array leaves them as
                // they are.
                if (step.stationTags is {Length: not 0})
                {
                    gameObject.UpdateTags(step.stationTags);
                }
            }
            
            // Quit if nothing worked
            if (craftingSteps.Count == 0)
            {
                // Nothing advanced, so no data, indicators, spawns or events are touched. Removals
                // only happened in the copy, so the dropped trackers stay, while in-place REVERT
                // jumps already applied do persist.
                _logger?.Log("No recipes found for " + interaction, CraftingLogType.RECIPE);
                return;
            }
            
            // Update the current recipes if something changed
            if (remainingRecipes.Count > 0)
            {
                // An empty remaining list leaves _currentRecipes as it was.
                _currentRecipes = remainingRecipes;
            }

            if (_tempHandler)
            {
                // Temperature is refreshed just before the data goes out, on top of the
                // OnTempChanged updates.
                _dataStorage["temperature"] = _tempHandler.GetTemperature();
            }
            
            var activatable = interaction ? interaction.GetComponent<Activatable>() : null;
            // Inject data if the appropriate tag is on (an adapter is needed)
            if (interaction && interaction.IsTaggedAs(SpecialTags.PROVIDER))
            {
                // Only add if it doesn't exist yet
                if(activatable)
                {
                    // Activatable data only fills keys that are still missing, so values already
                    // in the store win.
                    foreach (var keyValuePair in activatable.Data.Where(keyValuePair => !_dataStorage.ContainsKey(keyValuePair.Key)))
                    {
                        _dataStorage.Add(keyValuePair.Key, keyValuePair.Value);
                    }
                }

                // Overwrite
                foreach (var dataProvider in interaction.GetData().Values)
                {
                    var additive = interaction.IsTaggedAs(SpecialTags.ADDITIVE);
                    var key = dataProvider.GetKey();
                    var value = dataProvider.GetData();

                    // Without the ADDITIVE tag, or for a new key, the provided value replaces the
                    // stored one. Otherwise the two are combined by the value's type alias: stored
                    // int 3 and provided int 2 give 5, and strings are concatenated. An unknown
                    // alias keeps the stored value. The stored value must box the same type as the
                    // alias, since unboxing needs an exact type match.
                    if (!additive || !_dataStorage.ContainsKey(key))
                    {
                        _dataStorage[key] = value;
                    }
                    else 
                    {
                        var additiveValue = _dataStorage[key];
                        var alias = value.GetAlias();
                        _dataStorage[key] = alias switch
                        {
                            "float" => (float)additiveValue + (float)value,
                            "string" => (string)additiveValue + (string)value,
                            "double" => (double)additiveValue + (double)value,
                            "decimal" => (decimal)additiveValue + (decimal)value,
                            "int" => (int)additiveValue + (int)value,
                            "byte" => (byte)additiveValue + (byte)value,
                            "short" => (short)additiveValue + (short)value,
                            "long" => (long)additiveValue + (long)value,
                            _ => additiveValue
                        };
                    }

                }
            }
            
            // Update all the indicators used by this cycle
            foreach (var stepToggle in new HashSet<string>(craftingSteps.Where(
                step => step.indicatorList is {Length: > 0}
            ).Select(step => step.indicatorList).SelectMany(x => x)))
            {
                // Keys were gathered into a set first, so a key listed by several advanced steps
                // flips its indicator only once per use; keys without an indicator are ignored.
                if (_indicators.TryGetValue(stepToggle, out var indicator))
                {
                    if (indicator.value)
                    {
                        // Flips instead of setting, so a later use that lists the same key turns
                        // the indicator back.
                        indicator.value.SetActive(!indicator.value.activeSelf);
                        
                        // Receivers on the indicator object get the data right after the flip, on
                        // every client.
                        foreach (var receiver in indicator.value.GetComponents<ICraftingDataReceiver>())
                        {
                            receiver.AcceptData(gameObject, _dataStorage);
                        }
                        
                        // Events get the incoming object, or the station itself for code-driven
                        // uses.
                        if (indicator.value.activeSelf) indicator.onIndicatorToggle.Invoke(interaction ? interaction : gameObject);
                        else indicator.onIndicatorToggleOff.Invoke(interaction ? interaction : gameObject);
                        
                    
                        // Check toggle state of the indicator
                        if (indicator.value.activeSelf == _initialIndicatorStates[_indicators.Keys.ToList().IndexOf(indicator.key)])
                        {
                            // Back at its initial state after the flip means one fewer toggled
                            // indicator. The initial state is looked up by the key's position in
                            // the lookup's key list. Example: an indicator that starts off and is
                            // turned on adds 1, and turning it off again subtracts 1.
                            _activeIndicators--;
                        }
                        else
                        {
                            _activeIndicators++;
                        }
                        
                    } else {
                        // An indicator with no GameObject fires its on event every time it is
                        // reached and never changes the active count.
                        indicator.onIndicatorToggle.Invoke(interaction ? interaction : gameObject);
                    }
                }
            }
            
            if (interaction && interaction.IsTaggedAs(SpecialTags.FEEDBACK))
            {
                // Objects tagged FEEDBACK must have a CraftingFeedback component.
                interaction.GetComponent<CraftingFeedback>().Invoke();
            }
            
            var recipeCompleted = false;
            RecipeTracker completedRecipe = null;
            
            // The first tracker in list order with all steps done becomes the completed recipe,
            // and the loop stops at the next match.
            foreach (var currentRecipe in _currentRecipes.Where(
                         currentRecipe => currentRecipe.Recipe != null 
                                          && currentRecipe.StepsDone >= currentRecipe.Recipe.steps.Length))
            {
                if(recipeCompleted) break;
                
                recipeCompleted = true;
                completedRecipe = currentRecipe;

                if (!string.IsNullOrEmpty(currentRecipe.Recipe.completionData))
                {
                    // Written before the master sends data to receivers and products below, so
                    // they can read it under "completion_data".
                    _dataStorage["completion_data"] = currentRecipe.Recipe.completionData;
                }

                if (currentRecipe.Recipe.completionObjective.flag)
                {
                    VXRLModuleCompletion.CompleteObjective(currentRecipe.Recipe.completionObjective.value);
                }
            }
            
            // Do the rpcs (by master client if not already)
            if (PhotonNetwork.IsMasterClient)
            {
                // Send out data to provided interaction if exists
                if (interaction)
                {
                    // The master hands the shared data to every collected receiver, naming the
                    // incoming object as source; code-driven uses skip this.
                    foreach (var interactable in _receivers)
                    {
                        interactable.AcceptData(interaction, _dataStorage);
                    }
                }

                foreach (var step in craftingSteps)
                {
                    // Each non-null product is network-instantiated by directory plus prefab name,
                    // the same key Awake registers for craftable recipes.
                    if (step.thingsToCreate.Length != 0)
                    {
                        foreach (var toCreate in step.thingsToCreate)
                        {
                            if (toCreate == null)
                            {
                                continue;
                            }
                            var spawnedProduct = PhotonNetwork.Instantiate(step.directoryToCreate + toCreate.name, spawnPos.position, spawnPos.rotation);
                            
                            if (spawnedProduct.TryGetComponent(out RespawnableExpObj componentExperiment))
                            {
                                componentExperiment.WasCreated = true;
                            }

                            // Send out data to created object if exists
                            if (!interaction) continue;
                            
                            // Products only receive data when an object triggered the use.
                            var interactables = spawnedProduct.GetComponents<ICraftingDataReceiver>();
                            foreach (var interactable in interactables)
                            {
                                interactable.AcceptData(interaction, _dataStorage);
                            }
                        }
                    }

                    // When done, act upon the used object
                    if (interaction)
                    {
                        // The action comes from each advanced step in turn, so two advanced steps
                        // can both act on the same object.
                        switch (step.actionOnIncoming)
                        {
                            case CraftingRecipe.IncomingAction.NONE:
                                // Do nothing
                                break;
                            // Asks every client to reset the ICraftingResetReceiver components on
                            // the incoming object.
                            case CraftingRecipe.IncomingAction.RESET:
                                // Reset the interaction (in this case, a potential receiver of this station)
                                photonView.SendTelegram("reset_crafting_station", RpcTarget.All, interactionId);
                                break;
                            // Removes the object for every client.
                            case CraftingRecipe.IncomingAction.CONSUME:
                                // Destroy the object
                                PhotonNetwork.Destroy(interaction);
                                break;
                            // Stores the object on every client under the step's first indicator
                            // key; a STORE step without indicators leaves the object where it is.
                            case CraftingRecipe.IncomingAction.STORE:
                                // Check if it has an indicator attached
                                if (step.indicatorList.Length != 0)
                                {
                                    photonView.SendTelegram("store_into_crafting_station", RpcTarget.All, step.indicatorList[0], interactionId);
                                }
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }
                }
            }
            
            // completedRecipe is null when nothing completed, so the recipe name is printed empty.
            _logger?.Log($"Crafting on {gameObject.name} has {(recipeCompleted ? "completed" : "not completed")} a step for recipe {completedRecipe?.Recipe.name}", CraftingLogType.CRAFTING);
            
            
            // Determine which kind of "done" event has to be run, unless its skipped
            bool skipEvent;
            // A use that only advanced steps fires onStep unless every advanced step asked to skip
            // it.
            if (!recipeCompleted)
            {
                skipEvent = craftingSteps.All(s => s.skipStepCompleteAction);
                
                if (!skipEvent)
                {
                    onStep.Invoke();
                }
            }
            
            // Log a report, if any
            craftingSteps.Where(s => !string.IsNullOrEmpty(s.labReportMessageOnStep)).ToList()
                .ForEach(s => { LabReport.Instance.AddWithTimeStamp(s.labReportMessageOnStep); });
            
            // Let the grabbable do its stuff (retrieve from fluid)
            if (activatable)
            {
                // Runs on every client, after the activatable's data was read above.
                activatable.CleanData();
            }
            
            // If the recipe is completed, execute completion actions
            if (!recipeCompleted)
            { 
                return;
            }
            
            // Determine if the completion action should be skipped
            skipEvent = completedRecipe.Recipe.steps.Last().skipStepCompleteAction;
            
            // Execute completion actions.
            switch (completedRecipe.Recipe.completionAction)
            {
                // Fires onRecipe, can lock filling or emptying, and disables the station while
                // keeping the trackers. The enabled flag is then synced from the PhotonView owner,
                // and only Reset turns it back on.
                case CraftingRecipe.CompletionActions.DISABLE:
                    if (!skipEvent) onRecipe.Invoke();
                    
                    if (_fluidContainer && completedRecipe.Recipe.disableFluidFilling)
                    {
                        _fluidContainer.EnableFilling(false);
                    }
                    if (_fluidContainer && completedRecipe.Recipe.disableFluidEmptying)
                    {
                        _fluidContainer.EnableEmptying(false);
                    }
                        
                    enabled = false;
                    return;
                // Reset runs first so stored objects are released before the master destroys the
                // station.
                case CraftingRecipe.CompletionActions.DESTROY:
                    if (!skipEvent) onRecipe.Invoke();
                    
                    Reset();
                    if (PhotonNetwork.IsMasterClient)
                    {
                        PhotonNetwork.Destroy(gameObject);
                    }
                    return;
                // Fires onRecipe and starts every recipe over.
                case CraftingRecipe.CompletionActions.RESET:
                    if (!skipEvent) onRecipe.Invoke();
                    
                    Reset();
                    return;
                // Counts as a step: fires onStep and moves the tracker back to revertTo so the
                // recipe repeats. With three steps and revertTo 0 it runs again from its first
                // step.
                case CraftingRecipe.CompletionActions.REVERT:
                    if (!skipEvent) onStep.Invoke();

                    completedRecipe.StepsDone = completedRecipe.Recipe.revertTo;
                    return;
                // Any other completion action behaves like RESET.
                default:
                     if (!skipEvent) onRecipe.Invoke();
                    
                     Reset();
                    break;
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Decides whether an entering body may craft. Grabbables pass, except that NO_THROW ones
        /// must be held and CRAFT_ON_ACTIVATE ones are left to Activate; non-grabbables need the
        /// STATIC tag. Only the master checks, then broadcasts the body's view id so every client
        /// runs the same use once.
        /// </summary>
        public void OnTriggerEnter(Collider other)
        {
            if (!other) return;
            _logger?.Log("Trigger enter: " + other.name, CraftingLogType.PHYSICS);
            
            // Only for master client in order to avoid duplicated calls
            if (!enabled || !PhotonNetwork.IsMasterClient) return;
            
            var body = other.attachedRigidbody;
            if(!body) 
            {
                _logger?.Log("No rigidbody found on " + other.name, CraftingLogType.PHYSICS);
                return;
            }
            _logger?.Log("Found body " + body.name, CraftingLogType.PHYSICS);

            // Some interactions should not be possible if the player is not grabbing them or they are set to be static
            if (body.GetComponent<GrabbableNetworkController>())
            {
                if (!body.GetComponent<GrabbableNetworkController>().IsHeldNetworked && body.gameObject.IsTaggedAs(SpecialTags.NO_THROW))
                {
                    _logger?.Log("No throw test failed", CraftingLogType.PHYSICS);
                    return;
                }
                
                // Do not interact with object further, is handled by on Activate
                if (body.gameObject.IsTaggedAs(SpecialTags.CRAFT_ON_ACTIVATE))
                {
                    _logger?.Log("Craft on activate detected, skipping interaction", CraftingLogType.PHYSICS);
                    return;
                }
            }
            else
            {
                // No throwing allowed
                if (!body.gameObject.IsTaggedAs(SpecialTags.STATIC))
                {
                    _logger?.Log("No grabbable found, skipping interaction", CraftingLogType.PHYSICS);
                    return;
                }
            }

            // The body's object needs a PhotonView, because its id is what every client resolves.
            var photonId = body.gameObject.GetPhotonView().ViewID;
            _logger?.Log("Sending object " + body.name + " to master with id " + photonId, CraftingLogType.PHYSICS);
            
            photonView.SendTelegram("use_crafting_station", RpcTarget.All, photonId, Array.Empty<string>());
        } 
        #endregion
        #region RPCs
        /// <summary>
        /// Resets every ICraftingResetReceiver on the object with the given view id; since this
        /// class implements that interface, it can be another crafting station.
        /// </summary>
        private static void SendResetRPC(int id)
        {
            // Get all crafting data providers
            var resetReceivers = PhotonNetwork.GetPhotonView(id).gameObject.GetComponents<ICraftingResetReceiver>();
            
            // Reset all interactions 
            foreach (var receiver in resetReceivers)
            {
                receiver.Reset();
            }
        }
        #endregion
        #region Interface Impl.
        /// <summary>
        /// The owner writes the enabled flag and everyone else adopts it, so a disabled station
        /// stays disabled on other clients.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                //We own this client. Send others our data.
                stream.SendNext(enabled);

            }
            else if (stream.IsReading)
            {
                //Network player. Receive data.
                enabled = (bool)stream.ReceiveNext();
            }
        }
        /// <summary>
        /// Crafting by activating an object tagged CRAFT_ON_ACTIVATE, the case OnTriggerEnter
        /// skips; master-only like the trigger path.
        /// </summary>
        public void Activate(GameObject activator)
        {
            if(!enabled || !PhotonNetwork.IsMasterClient || !activator.IsTaggedAs(SpecialTags.CRAFT_ON_ACTIVATE)) return;
            
            var photonId = activator.GetPhotonView().ViewID;
            photonView.SendTelegram("use_crafting_station", RpcTarget.All, photonId, Array.Empty<string>());
        }

        /// <summary>
        /// Keeps the latest temperature in the data only when a temperature handler is present.
        /// </summary>
        public void OnTempChanged(float temperature)
        {
            if (_tempHandler)
            {
                _dataStorage["temperature"] = temperature;
            }
        }
        
        /// <summary>
        /// Binds each telegram name to its handler on this PhotonView; the handler's parameters
        /// must match what senders pass, such as the eight arrays of "sync_crafting".
        /// </summary>
        public void LazyRegister()
        {
            Telegram.Register("request_sync_crafting", photonView, new Action<Player>(ProcessSyncRequestRPC));
            Telegram.Register("sync_crafting", photonView, new Action<string[], object[], bool[], int[], int[], bool[], int[], string[]>(ReceiveSyncDataRPC));
            Telegram.Register("reset_crafting_station", photonView, new Action<int>(SendResetRPC));
            Telegram.Register("store_into_crafting_station", photonView, new Action<string, int>(StoreRPC));
            Telegram.Register("use_crafting_station", photonView, new Action<int, string[]>(DoCraftingRPC));
        }
        
        /* Just here for when the object pool wants to recreate objects without InitNetworkObject being called */
        public void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            // A pooled object re-created while disabled reruns Awake to register products and
            // request state again.
            if (!enabled)
            {
                Awake();
            }
        }
        
        /* Just here for when this object isnt on an object pool */
        public void Init()
        {
            // Same re-initialisation for an object that is not pooled.
            if (!enabled)
            {
                Awake();
            }
        }
        #endregion
        #region State Sync
        /// <summary>
        /// Registers every craftable product with the prefab pool under directory plus name so the
        /// master can network-instantiate it, then starts the state request.
        /// </summary>
        private void Awake()
        {
            // Preregister every product that should be in the recipe so it can be spawned over the network
            foreach (var recipe in craftableRecipes)
            {
                foreach (var step in recipe.steps)
                {
                    foreach (var toCreate in step.thingsToCreate)
                    {
                        if (toCreate == null) continue;
                        PhotonNetwork.PrefabPool.RegisterPrefab(step.directoryToCreate + toCreate.name, toCreate);
                    }
                }
            }
            
            StartCoroutine(RequestWhenReady());
        }

        private IEnumerator RequestWhenReady()
        {
            // Waits for a room, since telegrams are sent there; the master holds the state itself
            // and asks nothing.
            yield return new WaitUntil(() => PhotonNetwork.InRoom);

            if (PhotonNetwork.IsMasterClient) yield break;
            
            photonView.SendTelegram("request_sync_crafting", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer);
        }

        /// <summary>
        /// Master-only answer to a sync request. It flattens the data dictionary, indicator states,
        /// tracker index, steps and global flag, and stored objects into parallel arrays. Each
        /// stored object becomes a view id and its key. Only the asking player receives them.
        /// </summary>
        private void ProcessSyncRequestRPC(Player player)
        {
            
            if (!PhotonNetwork.IsMasterClient)
            {
                Debug.LogError($"Tried to process request from {player} while not on  master! Aborting...");
                return;
            }
            
            // Missing indicators are sent as false so positions stay aligned with the indicators
            // list.
            var indicatorStates = new bool[indicators.Count];

            for (var i = 0; i < indicators.Count; i++)
            {
                if(indicators[i] == null || !indicators[i].value) continue;
                
                indicatorStates[i] = indicators[i].value.activeSelf;
            }
            
            var recipeIndices = _currentRecipes.Select(tracker => tracker.Index).ToArray();
            var recipeStageIndices = _currentRecipes.Select(tracker => tracker.StepsDone).ToArray();
            var recipeGlobalBools = _currentRecipes.Select(tracker => tracker.Global).ToArray();

            var storageObjs = new List<int>();
            var storageIndicators = new List<string>();
            // Each stored object becomes one entry at the same position in both lists, so a key
            // holding two objects appears twice.
            foreach (var objList in _incomingStorage)
            {
                for (var i = 0; i < objList.Value.Count; i++)
                {
                    storageObjs.Add(objList.Value[i].Obj.GetPhotonView().ViewID);
                    storageIndicators.Add(objList.Key);
                }
                
            }

            photonView.SendTelegram("sync_crafting", player, _dataStorage.Keys.ToArray(), _dataStorage.Values.ToArray(), indicatorStates, recipeIndices, recipeStageIndices, recipeGlobalBools, storageObjs.ToArray(), storageIndicators.ToArray());
        }

        /**
         * Receive the sync states, including a list of current recipe directions, stored objects of previous recipe, data (components) of these objects
         */
        private void ReceiveSyncDataRPC(string[] keys, object[] data, bool[] receivedStates, int[] recipeIndices, int[] recipeStageIndices, bool[] globalBools, int[] storageObjs, string[] storageIndicators)
        {
            // Applies the master's state on a joining client. Each group of parallel arrays is
            // read only up to its shortest length. Null keys and out-of-range recipe indices or
            // stages are skipped. Data, trackers and storage are replaced, not merged.
            _logger?.Log($"Crafting station on {gameObject} received sync states from master \n" +
                      $"Received {keys.Length} data keys, {data.Length} data entries, {receivedStates.Length} indicator states, {recipeIndices.Length} recipes, {recipeStageIndices.Length} recipe stages, {globalBools} global flags, {storageObjs.Length} stored objects, {storageIndicators.Length} indicators for those stored objects", CraftingLogType.CRAFTING);
            
            _dataStorage.Clear();
            var dataCount = Math.Min(keys.Length, data.Length);
            for (var i = 0; i < dataCount; i++)
            {
                var key = keys[i];
                var value = data[i];
                
                if (key == null) continue;
                _dataStorage[key] = value;
            }
            
            // Each indicator shown differently by the master is set without firing its events and
            // counts as one more toggled indicator.
            var stateCount = Math.Min(indicators.Count, receivedStates.Length);
            for (var i = 0; i < stateCount; i++)
            {
                if (!indicators[i].value || indicators[i].value.activeSelf == receivedStates[i]) continue;
                
                indicators[i].value.SetActive(receivedStates[i]);
                _activeIndicators++;
            }

            _currentRecipes.Clear();
            var recipeCount = Math.Min(recipeIndices.Length, Math.Min(recipeStageIndices.Length, globalBools.Length));
            for (var i = 0; i < recipeCount; i++)
            {
                var recipeIndex = recipeIndices[i];
                var recipeStage = recipeStageIndices[i];
                var recipeGlobal = globalBools[i];

                var recipeList = recipeGlobal ? globalRecipes : craftableRecipes;
                // The flag picks globalRecipes or craftableRecipes, matching how ResetRecipes
                // numbered the trackers.
                if (recipeIndex < 0 || recipeIndex >= recipeList.Count) continue;
                
                var recipe = recipeList[recipeIndex];
                // A stage may equal the step count, meaning the recipe is finished; a null recipe
                // accepts any non-negative stage.
                if (recipeStage < 0 || (recipe && recipeStage > recipe.steps.Length)) continue;

                _currentRecipes.Add(new RecipeTracker
                {
                    Global = recipeGlobal,
                    Recipe = recipe,
                    StepsDone = recipeStage,
                    Index = recipeIndex,
                });
            }
            
            _incomingStorage.Clear();
            var storageCount = Math.Min(storageObjs.Length, storageIndicators.Length);
            for (var i = 0; i < storageCount; i++)
            {
                if (storageIndicators[i] == null) continue;
                // Runs the store on this client too, so the objects are hidden and parented here
                // as well.
                StoreRPC(storageIndicators[i], storageObjs[i]);
            }
        }
        #endregion
        
        /// <summary>
        /// Inspector button logging how far each craftable recipe has got; trackers are matched by
        /// recipe name, and one missing from the running list is reported as failed or completed.
        /// </summary>
        [Button]
        private void DebugCraftingRecipes()
        {
            var report = enabled ? "" : "\"" + gameObject.name + "\"'s crafting station is currently disabled\n";
            
            if (craftableRecipes is not {Count: > 0})
            {
                if (globalRecipes is not {Count: > 0})
                {
                    report += "No craftable recipes found on \"" + gameObject.name + "\"";
                }
                else
                {
                    report += "Only global recipes found on \"" + gameObject.name + "\"";
                }
            }
            else
            {
                report += "Crafting recipes for " + "\"" + gameObject.name + "\"" + ":\n";
                for (var i = 0; i < craftableRecipes.Count; i++)
                {
                    var progress = _currentRecipes.Find(r => r.Recipe.name == craftableRecipes[i].name);
                    if (progress == null)
                    {
                        report += $"Recipe {i} has already failed or completed ({craftableRecipes[i].name})\n";
                        continue;
                    }
                    report += $"Recipe {i}: <b>{progress.StepsDone} step(s) complete</b> ({craftableRecipes[i].name})\n";
                }
            }
            
            Debug.Log(report + "\n");
        }
        
        /// <summary>
        /// Inspector button logging the toggled count and, per indicator, whether it differs from
        /// its start state and which objects are stored under its key.
        /// </summary>
        [Button]
        private void DebugCurrentIndicators()
        {
            var report = enabled ? "" : "\"" + gameObject.name + "\"'s crafting station is currently disabled\n";
            
            if(indicators is not {Count: > 0})
            {
                report += "No indicators found for " + "\"" + gameObject.name + "\"";  
            }
            else
            {
                report += $"Found {_activeIndicators} toggled indicators for \"{gameObject.name}\" (out of {indicators.Count}):\n";
                for (var i = 0; i < indicators.Count; i++)
                {
                    var indicator = indicators[i].value;
                    var previouslyStored = _incomingStorage.GetValueOrDefault(indicators[i].key);
                    
                    report += indicators[i].key;
                    if (indicator)
                    {
                        // Before Start the initial states are empty, so every indicator reads as
                        // not toggled.
                        report += " is " + (_initialIndicatorStates is {Length: > 0} && indicator.activeSelf != _initialIndicatorStates[i] ? "<b>TOGGLED</b>" : "not toggled");
                    }
                    else
                    {
                        report += " is not tied to a gameObject";
                    }

                    if (previouslyStored is {Count: > 0})
                    {
                        report += " and contains stored objects: ";
                        report = previouslyStored.Aggregate(report, (current, stored) => current + (stored.Obj.name + ", "));
                    }
                    
                    report += "\n";
                }
            }
            
            Debug.Log(report + "\n");
        }
    }
}
