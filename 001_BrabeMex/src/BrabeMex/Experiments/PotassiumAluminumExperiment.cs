/*
 * Drives the stages of an alum-from-aluminum experiment, with one serialized AlumVersion choosing
 * which stage this object plays. Update steps a per-version state machine (_reactionStep, with
 * _time as a timer) that watches fluid contents and temperature. Along the way it locks or unlocks
 * the parent FluidContainer, toggles effect objects and fires named recipes on the parent
 * CraftingStation. OnDisable fires follow-up recipes on the stations this container pours into or
 * stores, and OnEndPourInto starts filtering when poured into a ready flask. OnEnable resets step
 * and timer, so re-enabling restarts the sequence.
 */
using System.Linq;
using UnityEngine;
using BrabeMex.Crafting;
using BrabeMex.Fluids;
using BrabeMex.Misc;
using BrabeMex.Temperature;

namespace BrabeMex.Experiments
{
    public class PotassiumAluminumExperiment : MonoBehaviour, IFluidEventReceiver
    {
        [SerializeField]    private AlumVersion     aluminumVersion = AlumVersion.BEAKER_STRIPS;
        /// <summary>
        /// These are toggled as one group; the first element's active state decides whether the
        /// group counts as on.
        /// </summary>
        [SerializeField]    private GameObject[]    effectGOs;

        private FluidContainer                  _fluidContainer;
        private CraftingStation                 _craftingStation;
        private NetworkedTempHandler            _tempHandler;
        private ParticleSystem                  _particles;
        private ParticleSystem.MainModule       _partMain;
        private ParticleSystem.EmissionModule   _partEm;
        private ParticleSystem.ShapeModule      _partShp;

        
        /// <summary>
        /// Stage index within the chosen version's sequence. Each branch reads it differently, and
        /// OnDisable checks BEAKER_CRYSTALS step 2 again.
        /// </summary>
        private int     _reactionStep;
        /// <summary>
        /// Seconds counted only while a branch's temperature condition holds, not wall time.
        /// </summary>
        private float   _time;

        private void OnEnable()
        {
            _time = 0f;
            _reactionStep = 0;
            
            if (!_fluidContainer)
                _fluidContainer = GetComponentInParent<FluidContainer>();
            if (!_craftingStation)
                _craftingStation = GetComponentInParent<CraftingStation>();
            if (!_tempHandler)
                _tempHandler = GetComponentInParent<NetworkedTempHandler>();

            // Particle modules are only needed for the crystal version and are fetched once; later
            // enables skip this.
            if (aluminumVersion != AlumVersion.BEAKER_CRYSTALS || _particles)
                return;
            _particles = GetComponent<ParticleSystem>();
            _partMain = _particles.main;
            _partEm = _particles.emission;
            _partShp = _particles.shape;
            // Starts with a centered cube-shaped emission volume; step 1 of the crystal branch
            // later flattens and lowers it.
            _partShp.scale = 0.45f * Vector3.one;
            _partShp.position = Vector3.zero;
        }
        
        private void Update()
        {
            if (!enabled)
                return;

            switch (aluminumVersion)
            {
                case AlumVersion.BEAKER_STRIPS:
                    if (_reactionStep == 0)
                    {
                        // Step 0 waits for CheckForKey to pass for potassium hydroxide with 13. It
                        // then rounds that fluid off and locks the container, so no filling or
                        // emptying can happen while the reaction runs.
                        if (_fluidContainer && _fluidContainer.CheckForKey("potassium_hydroxide", 13f, out _))
                        {
                            _reactionStep++;
                            _fluidContainer.RoundOff("potassium_hydroxide", 0f);
                            _fluidContainer.EnableFilling(false);
                            _fluidContainer.EnableEmptying(false);
                        }
                    }
                    else if (_reactionStep == 1)
                    {
                        // Turns the effects on once, on the first frame of this step.
                        if (effectGOs is { Length: > 0 } && !effectGOs[0].activeSelf)
                            foreach (var vfx in effectGOs)
                                vfx.SetActive(true);
                        
                        // The amount added scales with fill fraction. At half full and 60 fps that
                        // is 0.0167 × 10 × 0.5 ≈ 0.083 per frame, so filling speeds up as the
                        // container fills.
                        _fluidContainer.AddFluid("potassium_aluminum_reaction", Time.deltaTime * 10f * (_fluidContainer.FluidMl() / _fluidContainer.Capacity), true);
                        if (!_fluidContainer.IsFull())
                            break;
                        // Once the container is full the step moves past 1, so the effects stop
                        // and "reacting_aluminum" fires a single time.
                        _reactionStep++;
                        if (effectGOs is { Length: > 0 } && effectGOs[0].activeSelf)
                            foreach (var vfx in effectGOs)
                                vfx.SetActive(false);
                        _craftingStation.TryRecipeViaCode("reacting_aluminum");
                    }

                    break;
                case AlumVersion.BEAKER_CRYSTALS:
                    // Nothing happens until both the particle system and the temperature handler
                    // exist; the step does not advance in the meantime.
                    if (_particles && _tempHandler)
                    {
                        var temp = _tempHandler.GetTemperature();
                        switch (_reactionStep)
                        {
                            case 0:
                                // Colder means bigger, faster and denser particles. At 30 degrees:
                                // start size 0, speed 0, rate 4. At 0 degrees: size 0.05, speed 1,
                                // rate 8.
                                _partMain.startSize = temp.Remap(0f, 30f, 0.05f, 0f);
                                _partMain.simulationSpeed = temp.Remap(0f, 30f, 1f, 0f);
                                _partEm.rateOverTime = temp.Remap(0f, 30f, 8f, 4f);
                                // On reaching 0 or below, the particle values are pinned at the
                                // cold end and timing starts.
                                if (temp <= 0f)
                                {
                                    _reactionStep++;
                                    _partMain.startSize = 0.05f;
                                    _partMain.simulationSpeed = 1f;
                                    _partEm.rateOverTime = 8f;
                                    _time = 0f;
                                }
                                break;
                            case 1:
                                // Time only counts while at or below 0 and is kept, not reset,
                                // when it warms up. So 15 s below freezing in total finishes the
                                // step.
                                if (temp <= 0f)
                                    _time += Time.deltaTime;
                                if (_time >= 15f)
                                {
                                    // Flattens the emission volume into a thin layer near the
                                    // bottom: 0.45 wide, 0.05 tall, at y −0.15.
                                    _partShp.position = new Vector3(0f, -0.15f, 0f);
                                    _partShp.scale = new Vector3(0.45f, 0.05f, 0.45f);
                                    _fluidContainer.EnableFilling(true);
                                    _fluidContainer.EnableEmptying(true);
                                    _craftingStation.TryRecipeViaCode("colder");
                                    // OnDisable requires step 2 before the crystal pour recipe can
                                    // fire.
                                    _reactionStep++;
                                }
                                break;
                        }
                    }

                    break;
                case AlumVersion.BEAKER_DUST:
                {
                    switch (_reactionStep)
                    {
                        case 0:
                        {
                            // Step 0 waits until CheckForKey passes for the reaction fluid in this
                            // beaker.
                            if (_fluidContainer && _fluidContainer.CheckForKey("potassium_aluminum_reaction", 0f, out _))
                                _reactionStep++;
                            break;
                        }
                        case 1:
                        {
                            // Drains the reaction fluid by 3 per second of frame time.
                            _fluidContainer.AddFluid("potassium_aluminum_reaction", Time.deltaTime * -3f, true);
                            if (_fluidContainer.CheckForKey("potassium_hydroxide", 0f, out _))
                                _fluidContainer.Replace("potassium_aluminum_reacted", "potassium_hydroxide", 13f, 6f);
                            // The check on the '!'-prefixed reaction key ends the step; the three
                            // fluids are then rounded off and the container is unlocked.
                            if (_fluidContainer.CheckForKey("!potassium_aluminum_reaction", 0f, out _))
                            {
                                _reactionStep++;
                                _fluidContainer.RoundOff("potassium_aluminum_reacted", 0f);
                                _fluidContainer.RoundOff("potassium_aluminum_reaction", 0f);
                                _fluidContainer.RoundOff("potassium_hydroxide", 0f);
                                _fluidContainer.EnableFilling(true);
                                _fluidContainer.EnableEmptying(true);
                            }
                            break;
                        }
                    }
                    break;
                }
                case AlumVersion.STIRRED_WITH_ACID:
                {
                    if (_tempHandler)
                    {
                        var temp = _tempHandler.GetTemperature();
                        switch (_reactionStep)
                        {
                            case 0:
                                // Reaching 100 or above locks the container and starts the
                                // effects.
                                if (temp >= 100f)
                                {
                                    _fluidContainer.EnableFilling(false);
                                    _fluidContainer.EnableEmptying(false);
                                    if (effectGOs is { Length: > 0 } && !effectGOs[0].activeSelf)
                                        foreach (var vfx in effectGOs)
                                            vfx.SetActive(true);
                                    _reactionStep++;
                                    _time = 0f;
                                }
                                break;
                            case 1:
                                // The 15 s timer only runs at 150 or above and stops at 15. It
                                // does not reset when the heat drops.
                                if (temp >= 150f && _time < 15f)
                                    _time += Time.deltaTime;
                                if (_time >= 15f)
                                {
                                    // After 15 s, every fluid except
                                    // potassium_aluminum_crystalizing shrinks by 1 per second
                                    // until only one entry is left.
                                    if (_fluidContainer.Fluids.Count > 1)
                                    {
                                        // ToArray takes a snapshot of the pairs, so the loop does
                                        // not enumerate the collection that AddFluid and RoundOff
                                        // change.
                                        foreach (var kvp in _fluidContainer.Fluids.Where(s => s.Key != "potassium_aluminum_crystalizing").ToArray())
                                        {
                                            _fluidContainer.AddFluid(kvp.Key, -Time.deltaTime, true);
                                            // kvp.Value comes from the snapshot taken before this
                                            // frame's subtraction, so an entry is rounded off on
                                            // the frame after it reaches zero.
                                            if (kvp.Value <= float.Epsilon)
                                                _fluidContainer.RoundOff(kvp.Key, 0f);
                                        }
                                    }
                                    else
                                    {
                                        // With one fluid left, "heated" fires and the sequence
                                        // moves on to cooling.
                                        _time = 0f;
                                        _craftingStation.TryRecipeViaCode("heated");
                                        _reactionStep++;
                                    }
                                }
                                break;
                            case 2:
                                // Once cooled to 30 or below, the effects switch off and "cold" is
                                // requested.
                                if (temp <= 30f)
                                {
                                    if (effectGOs is { Length: > 0 } && effectGOs[0].activeSelf)
                                        foreach (var vfx in effectGOs)
                                            vfx.SetActive(false);
                                    _craftingStation.TryRecipeViaCode("cold");
                                }
                                break;
                        }
                    }
                    break;
                }
                // The filter versions do all their work in OnDisable and OnEndPourInto.
                case AlumVersion.FILTER_CRYSTALS:
                case AlumVersion.FILTER_DUST:
                default:
                    break;
            }
        }

        /// <summary>
        /// Disabling this component fires the follow-up recipes for its stage. The pour and storage
        /// lists are read as they are at that moment.
        /// </summary>
        public void OnDisable()
        {
            switch (aluminumVersion)
            {
                // Fires "dirty" on each station tagged filter_paper held in the station's "filter"
                // storage.
                case AlumVersion.FILTER_DUST:
                {
                    //Mixed with filter paper
                    foreach (var go in _craftingStation.GetStorage("filter"))
                        if (go.TryGetComponent<CraftingStation>(out var h) && h.gameObject.IsTaggedAs("filter_paper"))
                            h.TryRecipeViaCode("dirty");
                    break;
                }
                // Same search as FILTER_DUST, but the recipe is "crystal".
                case AlumVersion.FILTER_CRYSTAL_DUST:
                {
                    //Mixed with filter paper and is much yellower
                    foreach (var go in _craftingStation.GetStorage("filter"))
                        if (go.TryGetComponent<CraftingStation>(out var h) && h.gameObject.IsTaggedAs("filter_paper"))
                            h.TryRecipeViaCode("crystal");
                    break;
                }
                case AlumVersion.BEAKER_DUST:
                {
                    // Walks each container this beaker pours into. A beaker50, or a funnel with
                    // paper, reacts directly. A funnel without paper passes the recipe one level
                    // down, to the beaker50 containers it pours into.
                    foreach (var cont in _fluidContainer.GetPourIntoList)
                    {
                        if (!cont.TryGetComponent<CraftingStation>(out var pourCont)) 
                            continue;
                        if (pourCont.gameObject.IsTaggedAs("beaker50"))
                        {
                            //Yellower line reaction
                            pourCont.TryRecipeViaCode("reacted_aluminum");
                        }
                        else if (pourCont.gameObject.IsTaggedAs("generic_funnel"))
                        {
                            if (pourCont.gameObject.IsTaggedAs("funnel_with_paper"))
                            {
                                pourCont.TryRecipeViaCode("reacted_aluminum");
                            }
                            else
                            {
                                var children = cont.GetPourIntoList;
                                if (children.Count <= 0) 
                                    continue;
                                foreach (var subCont in children.Where(z => z.gameObject.IsTaggedAs("beaker50")))
                                {
                                    //Colorless logic
                                    if (subCont.TryGetComponent<CraftingStation>(out var pourSubCont))
                                        pourSubCont.TryRecipeViaCode("reacted_aluminum");
                                }
                            }
                        }
                    }
                    break;
                }
                case AlumVersion.BEAKER_CRYSTALS:
                {
                    // Runs only after the cooling stage finished in Update; otherwise disabling
                    // does nothing.
                    if (_reactionStep != 2)
                        break;
                    //Pouring into buchner funnel
                    foreach (var cont in _fluidContainer.GetPourIntoList)
                    {
                        if (!cont.TryGetComponent<CraftingStation>(out var pourCont)) 
                            continue;
                        // Needs a Buchner funnel that also has paper; if either tag is missing,
                        // the container is skipped.
                        if (!pourCont.gameObject.IsTaggedAs("buchner_funnel") || !pourCont.gameObject.IsTaggedAs("funnel_with_paper"))
                            continue;
                        var children = cont.GetPourIntoList;
                        if (children.Count <= 0) 
                            continue;
                        // The recipe fires on the funnel once for each filter flask it pours into.
                        foreach (var subCont in children.Where(z => z.gameObject.IsTaggedAs("filter_flask")))
                        {
                            //Spawn crystals, or set crystal count to transition liquid to clear
                            pourCont.TryRecipeViaCode("alum_crystals");
                        }
                    }
                    break;
                }
                case AlumVersion.FILTER_CRYSTALS:
                case AlumVersion.BEAKER_STRIPS:
                case AlumVersion.STIRRED_WITH_ACID:
                default:
                    break;
            }
        }

        /// <summary>
        /// Filtering starts when pouring ends into a filter flask holding at least 30. The flask
        /// also needs a FilterFlask component whose ConnectedWater check passes.
        /// </summary>
        public void OnEndPourInto(FluidContainer target)
        {
            if (aluminumVersion != AlumVersion.FILTER_CRYSTALS)
                return;
            if (!target.gameObject.IsTaggedAs("filter_flask") || target.FluidMl() < 30f)
                return;
            //Pouring into flask
            if (!target.TryGetComponent<FilterFlask>(out var flask))
                return;
            if (!flask.ConnectedWater)
                return;
            //Spawn crystals, or set crystal count to transition liquid to clear
            _craftingStation.TryRecipeViaCode("filtering");
        }

        public void OnEmpty()
        {
        }

        public void OnStartBeingPouredIn(FluidContainer source)
        {
        }

        public void OnEndBeingPouredIn(FluidContainer source)
        {
        }

        public void OnStartPourInto(FluidContainer target)
        {
        }

        /// <summary>
        /// Unity stores serialized enums by integer value, so reordering or inserting members
        /// changes which version existing objects use.
        /// </summary>
        private enum AlumVersion
        {
            BEAKER_STRIPS,
            BEAKER_CRYSTALS,
            BEAKER_DUST,
            FILTER_DUST,
            STIRRED_WITH_ACID,
            FILTER_CRYSTALS,
            FILTER_CRYSTAL_DUST
        }
        
    }
}
