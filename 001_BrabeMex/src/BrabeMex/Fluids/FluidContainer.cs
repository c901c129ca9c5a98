/*
 * Tracks the fluids in one container as a name-to-mL dictionary with a running total. Amounts are
 * clamped to a capacity and screened by black and white lists, and the level is drawn as a scaled
 * or blend-shaped indicator tinted by a volume-weighted colour. Each frame, Update moves fluid
 * into the containers handed in through PourList, splitting the rate across targets and across the
 * fluids present, and raises an emptying event when the container is tipped over. Additions and
 * removals go through AddFluid, which ends in UpdateVisuals; that method also applies fluid
 * recipes until none match and fires onEmpty on each change to empty. A pouring container sets and
 * clears the target's _isBeingPouredInto flag and drives its pour sound, while Photon streams the
 * enable flags and a joining non-master client asks the master for the full fluid list by
 * telegram.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autohand;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using SELSABEXTranslationHandler = VXRLTranslationHandler;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.Serialization;
using BrabeMex.Breakables;
using BrabeMex.Crafting;
using BrabeMex.Data_Providers;
using BrabeMex.Mass;
using BrabeMex.Misc;

namespace BrabeMex.Fluids
{
    /// <summary>
    /// Implements the interfaces that let the container report its contents as data, report a mass
    /// from fluid densities, replicate over Photon, register telegram handlers lazily and react to
    /// network instantiation.
    /// </summary>
    public class FluidContainer : MonoBehaviourPun, IDataProvider, IMass, IPunObservable, IReplicatedDataReceiver, ILazyTelegram, IPunInstantiateMagicCallback, IInit
    {
        [Header("Fluid")]
        [Label("    Infinite Source"), SerializeField]
        public bool infiniteSource;

        [ShowIf("infiniteSource"), Label("        Infinite Fluid"), SerializeField]
        public string singleFluid;

        [ShowIf("infiniteSource"), Label("    Can Infinite Pour"), SerializeField]
        public bool canInfinitePour;

        [FormerlySerializedAs("maxML"), HideIf("infiniteSource"), Label("    Max mL"), SerializeField]
        private float maxMl = 0;

        [ShowIf("ShowEmptyTransformField"), Label("        Emptying Transform"), SerializeField]
        public Transform emptyingTransform = null;

        [ShowIf("ShowEmptyBothSides"), Label("        Empty From Both Sides"), SerializeField]
        public bool emptyBothSides = false;

        [ShowIf(
                 EConditionOperator.And,
                 nameof(ShowEmptyBothSides),
                 nameof(emptyBothSides)
        )
        , Label("            2nd Emptying Transform"), SerializeField]
        public Transform emptyingTransform2 = null;

        [HideIf("infiniteSource"), Label("    Can Pour"), SerializeField]
        public bool canPour;

        [FormerlySerializedAs("pourableGO"), ShowIf("ShowPourableGo"),
         Label("        PourableFluid Component"), SerializeField]
        public PourableFluid pourableGo = null;

        [HideIf("infiniteSource"), Label("    Starting Fluids"), SerializeField]
        public List<FluidAndMl> startingFluids;

        [HideIf("infiniteSource"), Label("    Can Fill"), SerializeField]
        public bool startEnabledFilling = true;

        [HideIf("infiniteSource"), Label("    Can Empty"), SerializeField]
        public bool startEnabledEmptying = true;

        [HideIf("infiniteSource"), Label("    Blacklist"), SerializeField]
        private string[] blackList;

        [HideIf("infiniteSource"), Label("    Whitelist"), SerializeField]
        private string[] whiteList;


        [Header("Hint")]
        [ShowIf("infiniteSource"), Label("    Display Hint Text"), SerializeField]
        public bool displayHintText = false;

        [ShowIf(
                 EConditionOperator.And,
                 nameof(infiniteSource),
                 nameof(displayHintText)
        )
        , Label("        Hint TextMeshPro"), SerializeField]
        private TMPro.TextMeshProUGUI hint;

        [Header("Indicator"), Label("    Indicator"), SerializeField]
        private Renderer indicatorRenderer = null;

        [ShowIf("ShowIndicatorFields"), Label("    Use BlendShapes"), SerializeField]
        private bool blendIndicator = false;

        [ShowIf("ShowScaleIndicatorFields"), Label("        Scale Min"), SerializeField]
        private float minIndicatorHeight;

        [ShowIf("ShowScaleIndicatorFields"), Label("        Scale Max"), SerializeField]
        private float maxIndicatorHeight;

        [ShowIf("ShowBlendIndicatorFields"), Label("        Invert BlendShape"), SerializeField]
        private bool invertBlendShape = false;

        [HideIf("infiniteSource"), Label("    Fill With Dropper"), SerializeField]
        public bool fillWithDropper = true;

        [HideIf("infiniteSource"), Label("    Fill With Pour"), SerializeField]
        public bool fillWithPour = false;

        [ShowIf("ShowPourField"), Label("        Pour Speed (mL/s)"), SerializeField]
        private float pourStep;

        [ShowIf("ShowPourField"), Label("        Round Off Pour"), SerializeField]
        private float roundOffAmt = 1f;

        [ShowIf("ShowPourField"), Label("        Loop Pour"), SerializeField]
        private bool loopPourSound;

        [ShowIf("ShowLoopField"), Label("            Loop Source"), SerializeField]
        private AudioSource loopSource = null;

        [ShowIf("ShowPourIntoSoundField"), Label("            Pouring Sound"), SerializeField]
        private AudioClip pourIntoSound = null;

        [ShowIf("ShowPourIntoSoundField"), Label("            One Shot Source"), SerializeField]
        private SimpleAudioSource oneShotSource = null;

        [HideIf("infiniteSource"), SerializeField]
        private ParticleSystem customEmptyingParticles;

        [HideIf("infiniteSource")] public bool useCustomEmptyingMaterial = false;
        [HideIf("infiniteSource")] public AudioClip customEmptyingSound = null;


        [Space]
        [HideIf("infiniteSource")] public UnityEvent onEmpty;

        /// <summary>
        /// Filled in Start from this object and its children, including inactive ones; they receive
        /// pour-start, pour-end and empty notifications.
        /// </summary>
        private readonly List<IFluidEventReceiver> _receivers = new();

        /// <summary>
        /// Raised with the PhotonView ID by EmptyContainer; the container removes no fluid itself,
        /// so subscribers decide what emptying does.
        /// </summary>
        public static event Action<int> OnLiquidFall;
        /// <summary>
        /// Raised instead of OnLiquidFall when the container has no PhotonView.
        /// </summary>
        public static event Action<FluidContainer> SinglePlayerOnLiquidFall;
        public float GetMaxML => maxMl;
        /// <summary>
        /// Replaced as a whole by PourList with the caller's set, which is stored as given.
        /// </summary>
        public HashSet<FluidContainer> GetPourIntoList { get; private set; }
        /// <summary>
        /// Keys are fluid names, optionally followed by init data in braces; ProcessSyncRequest
        /// sends the brace content separately so clients can rebuild the same key.
        /// </summary>
        public Dictionary<string, float> Fluids;
        private HashSet<string> _blackListSet;
        private HashSet<string> _whiteListSet;

        private List<GameObject> _extraRenderers;
        private ParticleSystem _pouringParticles;
        private ParticleSystem.MainModule _pourPartMain;
        /// <summary>
        /// Set by FailedPourList; while it holds any entry the container does not auto-empty, and
        /// containers in it are skipped when pours are rounded off.
        /// </summary>
        private HashSet<FluidContainer> _failPourInto;

        private SkinnedMeshRenderer _skinnedIndicator;

        /// <summary>
        /// Written by the pouring container, not by this one: set while some source pours in and
        /// cleared when that source drops this target. While it is true, this container will not
        /// auto-empty.
        /// </summary>
        private bool _isBeingPouredInto;

        public float Capacity => maxMl;
        public bool GetFillingEnabled { get; private set; }
        public bool GetEmptyingEnabled { get; private set; }
        /// <summary>
        /// Hysteresis flag kept by AddFluid; it is set near capacity and cleared only after the
        /// level drops a further margin, so small pour jitter does not toggle it.
        /// </summary>
        public bool GetFullPourBool { get; private set; }

        private bool _isFiltering;
        private float _nonMiscCount;
        /// <summary>
        /// Running sum kept in step with Fluids by AddFluid and recomputed by RoundOff; amounts
        /// moved out by ApplyNonMiscible are taken from both, so they are excluded from it.
        /// </summary>
        private float _totalMl;

        //Used for pour offset (making containers seem fuller externally for the sake of liquid mixing)
        private float _fillOffset;
        /// <summary>
        /// Sent with sync data so clients can recolour the non-miscible layer without receiving its
        /// amount again.
        /// </summary>
        private string _latestNonMiscFluid;

        public void SetFiltering(bool f)
        {
            _isFiltering = f;
        }

        [HideInInspector]
        public Material latestMat;

        private Material _indicatorMaterial;

        /// <summary>
        /// Counts up to 0.5 seconds after each AddFluid resets it; RoundOffAll does nothing until
        /// it gets there, so a grab during an active pour does not snap amounts.
        /// </summary>
        private float _lastAddedTime;

        /// <summary>
        /// Visibility conditions for NaughtyAttributes inspector fields; they do not affect runtime
        /// behaviour.
        /// </summary>
        private bool ShowPourableGo => (infiniteSource && canInfinitePour) || (!infiniteSource && canPour);

        private bool ShowEmptyTransformField => startEnabledEmptying && !infiniteSource;
        private bool ShowPourField => fillWithPour && !infiniteSource;
        private bool ShowPourIntoSoundField => !loopPourSound && fillWithPour && !infiniteSource;
        private bool ShowLoopField => loopPourSound && fillWithPour && !infiniteSource;
        private bool ShowIndicatorFields => indicatorRenderer != null;
        private bool ShowScaleIndicatorFields => indicatorRenderer != null && !blendIndicator;
        private bool ShowBlendIndicatorFields => indicatorRenderer != null && blendIndicator;
        private bool ShowEmptyBothSides => pourableGo && pourableGo.pourThroughBottom;

        /// <summary>
        /// Rounds amounts when the container is grabbed or released; with no Grabbable on the
        /// object, nothing is subscribed.
        /// </summary>
        private void OnEnable()
        {
            if (!TryGetComponent(out Grabbable g))
            {
                return;
            }

            g.onGrab.AddListener(RoundOffWithGrab);
            g.onRelease.AddListener(RoundOffWithGrab);
        }

        /// <summary>
        /// Removes the same delegate that OnEnable added, so re-enabling does not stack listeners.
        /// </summary>
        private void OnDisable()
        {
            if (!TryGetComponent(out Grabbable g))
            {
                return;
            }

            g.onGrab.RemoveListener(RoundOffWithGrab);
            g.onRelease.RemoveListener(RoundOffWithGrab);
        }

        /// <summary>
        /// Can also run from AddFluid when Fluids is still null; the null-coalescing assignments
        /// keep any collections that already exist.
        /// </summary>
        private void Start()
        {
            GetFillingEnabled = startEnabledFilling;
            GetEmptyingEnabled = startEnabledEmptying;

            Fluids ??= new Dictionary<string, float>();
            _blackListSet ??= new HashSet<string>();
            GetPourIntoList ??= new HashSet<FluidContainer>();
            _failPourInto ??= new HashSet<FluidContainer>();

            //blackList setup
            foreach (string s in blackList)
            {
                _blackListSet.Add(s);
            }

            //whiteList setup
            _whiteListSet ??= new HashSet<string>();
            if (whiteList != null)
            {
                foreach (string s in whiteList)
                {
                    _whiteListSet.Add(s);
                }
            }

            // Receivers are gathered once here; children added later will not get fluid events.
            foreach (IFluidEventReceiver recv in
                     gameObject.GetComponentsInChildren<IFluidEventReceiver>(includeInactive: true))
            {
                _receivers.Add(recv);
            }

            // Goes through the setter so the particle renderer is cached for
            // SetCustomEmptyMaterial.
            SetCustomEmptyingParticles(customEmptyingParticles);

            // Applies the starting fluids and any recipes, then draws the indicator for the first
            // time.
            UpdateVisuals();
        }

        private ParticleSystemRenderer _customEmptyParticleRenderer;

        /// <summary>
        /// Caches the particle system's renderer, or clears the cache when given null.
        /// </summary>
        public void SetCustomEmptyingParticles(ParticleSystem ps)
        {
            customEmptyingParticles = ps;
            _customEmptyParticleRenderer = ps ? customEmptyingParticles.GetComponent<ParticleSystemRenderer>() : null;
        }

        public ParticleSystem GetCustomEmptyingParticles()
        {
            return customEmptyingParticles;
        }

        public bool HasCustomEmptyingParticles()
        {
            // Relies on the implicit UnityEngine.Object conversion, which is false for null or
            // destroyed systems.
            return customEmptyingParticles;
        }

        public void SetCustomEmptyMaterial(Material mat)
        {
            // Needs a particle system set through SetCustomEmptyingParticles first; otherwise the
            // cached renderer is null.
            _customEmptyParticleRenderer.material = mat;
        }

        /// <summary>
        /// Reused every frame to avoid allocation; it holds a copy of the positive amounts because
        /// the pour loop edits Fluids while it walks these values.
        /// </summary>
        private readonly List<FluidAndMl> _pourFluidSnapshot = new(8);

        /// <summary>
        /// Zero and negative entries are left out so they are not split into the pour.
        /// </summary>
        private void BuildPourFluidSnapshot()
        {
            _pourFluidSnapshot.Clear();
            if (Fluids == null) return;
            foreach (KeyValuePair<string, float> kvp in Fluids)
            {
                if (kvp.Value <= 0f) continue;
                _pourFluidSnapshot.Add(new FluidAndMl { fluidName = kvp.Key, fluidMl = kvp.Value });
            }
        }


        /// <summary>
        /// Runs three jobs in order: advance the round-off timer, transfer fluid into current pour
        /// targets, then check whether a tipped container should empty.
        /// </summary>
        private void Update()
        {
            if (_lastAddedTime < 0.5f)
            {
                _lastAddedTime += Time.deltaTime;
            }

            //pour fluids into other containers
            if (canInfinitePour || canPour)
            {
                if (_pouringParticles)
                {
                    // Number of targets; each frame's flow is divided evenly among them.
                    int tiltCount = GetPourIntoList.Count;

                    if (tiltCount > 0)
                    {
                        // An infinite source adds its single fluid directly and needs no snapshot.
                        if (!infiniteSource)
                        {
                            BuildPourFluidSnapshot();
                        }

                        // The particle colour is set only when the stream starts. A finite
                        // container takes its indicator's current colour, so it needs an
                        // indicatorRenderer.
                        if (!_pouringParticles.isPlaying)
                        {
                            if (infiniteSource)
                            {
                                FluidManager.Instance.GetFluid(singleFluid).TryGetMaterialColor(out Color col);
                                _pourPartMain.startColor = col;
                            }
                            else
                            {
                                _pourPartMain.startColor = indicatorRenderer.material.color;
                            }

                            _pouringParticles.Play();
                        }


                        float count = tiltCount;

                        foreach (FluidContainer p in GetPourIntoList)
                        {
                            // Per-target amount this frame. Example: pourMultiplyer 1, target
                            // pourStep 20 mL/s, deltaTime 0.02 s and two targets give 1 × 20 ×
                            // 0.02 / 2 = 0.2 mL.
                            float amt = pourableGo.pourMultiplyer * p.pourStep * Time.deltaTime / count;
                            if (infiniteSource)
                            {
                                if (p && p.gameObject)
                                {
                                    p.AddFluid(singleFluid, amt);
                                }
                            }
                            else
                            {
                                int snapshotCount = _pourFluidSnapshot.Count;
                                if (snapshotCount > 0)
                                {
                                    float snapshotCountFloat = snapshotCount;
                                    for (int i = 0; i < snapshotCount; i++)
                                    {
                                        FluidAndMl pair = _pourFluidSnapshot[i];
                                        // With filtering on, the source loses the original fluid
                                        // and the target gains the filtered name from
                                        // FluidFilterCache.
                                        string targetKey = _isFiltering ? FluidFilter(pair.fluidName) : pair.fluidName;
                                        // The target's amount is split evenly across the fluids.
                                        // Example: 0.2 mL over two fluids gives 0.1 mL each,
                                        // capped at the snapshot amount taken before any target
                                        // was served this frame.
                                        float split = Mathf.Clamp(amt / snapshotCountFloat, 0, pair.fluidMl);

                                        // Both names are recorded so that PourList and
                                        // EmptyPourList can round them off on source and target
                                        // when the pour ends.
                                        pourableGo.RecentlyPoured.Add(pair.fluidName);
                                        if (pair.fluidName != targetKey)
                                        {
                                            pourableGo.RecentlyPoured.Add(targetKey);
                                        }

                                        // A negative amount passes AddFluid's filling-disabled
                                        // check, so the source still drains when its own filling
                                        // is off.
                                        AddFluid(pair.fluidName, -split);
                                        p.AddFluid(targetKey, split);
                                    }
                                }
                            }

                            p.StartPourSound();

                            // Start events fire only on the first frame a target is poured into;
                            // the flag set below suppresses repeats.
                            if (!p._isBeingPouredInto)
                            {
                                foreach (IFluidEventReceiver r in _receivers)
                                {
                                    r.OnStartPourInto(p);
                                }

                                foreach (IFluidEventReceiver r in p._receivers)
                                {
                                    r.OnStartBeingPouredIn(this);
                                }
                            }

                            p._isBeingPouredInto = true;
                        }
                    }
                    else if (_pouringParticles.isPlaying)
                    {
                        _pouringParticles.Stop();
                    }
                }
            }

            // Auto-emptying happens only on the master client or outside a room, for finite
            // containers holding fluid with emptying enabled, and only while nothing is being
            // poured or failing to pour and no source is pouring in.
            if (PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient || infiniteSource || !(_totalMl > 0) ||
                !GetEmptyingEnabled || GetPourIntoList.Count > 0 || _failPourInto.Count > 0 || _isBeingPouredInto)
            {
                return;
            }

            // A dot product above 0.8 means the up axis is within about 36.9 degrees of straight
            // down, or, with emptyBothSides, of straight up.
            if (Vector3.Dot(transform.up, Vector3.down) > 0.8f
                || (emptyBothSides && Vector3.Dot(transform.up, Vector3.up) > 0.8f))
            {
                // EmptyContainer only raises an event, so this fires every frame for as long as
                // the tilt and conditions hold.
                EmptyContainer();
            }
        }

        /// <summary>
        /// Returns the key unchanged when the filter cache has no mapping for it.
        /// </summary>
        private static string FluidFilter(string key)
        {
            return FluidManager.Instance.FluidFilterCache.GetValueOrDefault(key, key);
        }

        /// <summary>
        /// Besides clearing amounts, restores the inspector's starting enable flags and removes the
        /// non-miscible layer. UpdateVisuals then fires onEmpty if the container was not already
        /// known to be empty. Unity also calls a public Reset on a component when it is reset in
        /// the Inspector.
        /// </summary>
        public void Reset()
        {
            Fluids?.Clear();
            _totalMl = 0;
            GetFullPourBool = false;
            EnableFilling(startEnabledFilling);
            EnableEmptying(startEnabledEmptying);
            ClearNonMiscible();
            UpdateVisuals();
        }

        public void EnableFilling(bool b)
        {
            GetFillingEnabled = b;
        }

        public void EnableEmptying(bool b)
        {
            GetEmptyingEnabled = b;
        }

        /// <summary>
        /// Fluid removal is left to whoever handles the event; this method changes no amounts.
        /// </summary>
        public void EmptyContainer()
        {
            if (photonView)
            {
                OnLiquidFall?.Invoke(photonView.ViewID);
            }
            else
            {
                SinglePlayerOnLiquidFall?.Invoke(this);
            }
        }

        private readonly List<FluidContainer> _pourRemovalBuffer = new(4);

        /// <summary>
        /// Compares the current targets with the incoming set. Targets no longer present get
        /// end-pour events, have their sound stopped and have the recently poured fluids rounded on
        /// both sides. The incoming set then becomes the pour list.
        /// </summary>
        public void PourList(HashSet<FluidContainer> incomingPourList)
        {
            // Targets to drop are collected before being processed, so their handling does not run
            // while the set is being enumerated.
            _pourRemovalBuffer.Clear();
            foreach (FluidContainer c in GetPourIntoList)
            {
                if (c != null && !incomingPourList.Contains(c))
                {
                    _pourRemovalBuffer.Add(c);
                }
            }

            for (int i = 0; i < _pourRemovalBuffer.Count; i++)
            {
                FluidContainer c = _pourRemovalBuffer[i];
                if (c._isBeingPouredInto)
                {
                    foreach (IFluidEventReceiver r in _receivers)
                    {
                        r.OnEndPourInto(c);
                    }

                    foreach (IFluidEventReceiver r in c._receivers)
                    {
                        r.OnEndBeingPouredIn(this);
                    }
                }

                // Cleared even when no start event was sent, so a later pour into the same target
                // fires start events again.
                c._isBeingPouredInto = false;
                c.StopPourSound();

                // Containers in the fail list received nothing from this pour, so their amounts
                // are left unrounded.
                if (!_failPourInto.Contains(c))
                {
                    if (infiniteSource)
                    {
                        // A step of 0 tells RoundOff to use the target's own roundOffAmt.
                        c.RoundOff(singleFluid, 0);
                    }
                    else
                    {
                        foreach (string s in pourableGo.RecentlyPoured)
                        {
                            c.RoundOff(s, 0);
                            RoundOff(s, 0);
                        }
                    }
                }
            }

            _pourRemovalBuffer.Clear();
            GetPourIntoList = incomingPourList;
        }

        /// <summary>
        /// Stores the caller's set as given.
        /// </summary>
        public void FailedPourList(HashSet<FluidContainer> incomingFailList)
        {
            _failPourInto = incomingFailList;
        }

        /// <summary>
        /// Tests whether key holds at least amt; inverse flips the answer. An amount of 0 only
        /// needs the key to be present. Infinity also passes when the entry equals maxMl. Example:
        /// 5 mL stored, amt 3: false inverse gives true, true inverse gives false. The key must
        /// already exist in Fluids.
        /// </summary>
        private bool CheckForAmt(string key, float amt, bool inverse)
        {
            return amt switch
            {
                0 => !inverse,
                float.PositiveInfinity => Math.Abs(Fluids[key] - maxMl) < Mathf.Epsilon || Fluids[key] >= amt
                    ? !inverse
                    : inverse,
                _ => Fluids[key] >= amt ? !inverse : inverse
            };
        }

        public bool CheckForKey(string key, out string firstMatch)
        {
            return CheckForKey(key, 0, out firstMatch);
        }

        /// <summary>
        /// Evaluates a small query language. Comparison operators test the total against amount.
        /// *FULL*, *NOT_FULL*, *EMPTY* and *NOT_EMPTY* test capacity or entry count. '#' names a
        /// group from FluidGroupingCache, '!#' negates a group and '!' negates a plain fluid.
        /// Anything else is a plain fluid name. firstMatch receives the fluid key that was actually
        /// checked.
        /// </summary>
        public bool CheckForKey(string key, float amount, out string firstMatch)
        {
            firstMatch = "";
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }

            switch (key)
            {
                // Example: key ">=" with amount 10 and 12 mL stored returns true; these cases
                // ignore fluid names.
                case ">=":
                    return FluidMl() >= amount;
                case ">":
                    return FluidMl() > amount;
                case "<=":
                    return FluidMl() <= amount;
                case "<":
                    return FluidMl() < amount;
                case "==":
                    return Math.Abs(FluidMl() - amount) < Mathf.Epsilon;
                case "!=":
                    return Math.Abs(FluidMl() - amount) > Mathf.Epsilon;
                // amount is treated as extra volume, so this asks whether adding it would reach
                // capacity.
                case "*FULL*":
                    return IsFull(amount);
                case "*NOT_FULL*":
                    return !IsFull(amount);
                // Counts dictionary entries, not mL; amounts moved into the non-miscible layer do
                // not count.
                case "*EMPTY*":
                    return Fluids.Count == 0;
                case "*NOT_EMPTY*":
                    return Fluids.Count != 0;
            }

            switch (key[0])
            {
                // Only the first group member that is present is checked, and firstMatch reports
                // that member so recipes can remove the right key.
                case '#' when FluidManager.Instance.FluidGroupingCache.TryGetValue(key, out string[] lookUp):
                    IEnumerable<string> enumerableLookUp = lookUp.Where(v => Fluids.ContainsKey(v));

                    if (!enumerableLookUp.Any())
                    {
                        return false;
                    }

                    foreach (string s in enumerableLookUp)
                    {
                        firstMatch = s;
                        return CheckForAmt(s, amount, false);
                    }

                    break;
                // The group is looked up without the leading '!'. It is true when no member is
                // present; otherwise only the first present member is tested, with the amount
                // check inverted.
                case '!' when key[1].Equals('#') &&
                              FluidManager.Instance.FluidGroupingCache.TryGetValue(key[1..], out string[] invLookUp):
                {
                    IEnumerable<string> enumerableInvLookUp = invLookUp.Where(v => Fluids.ContainsKey(v));

                    if (!enumerableInvLookUp.Any())
                    {
                        return true;
                    }

                    foreach (string s in enumerableInvLookUp)
                    {
                        return CheckForAmt(s, amount, true);
                    }

                    break;
                }
            }

            // Reached for plain names and for '#' keys that the grouping cache does not know,
            // which are then taken literally.
            firstMatch = key;

            if (!key[0].Equals('!'))
            {
                return Fluids.ContainsKey(key) && CheckForAmt(key, amount, false);
            }

            // A negated plain fluid is true when absent; when present it is true only if it holds
            // less than amount. With amount 0 a present fluid makes it false.
            if (!Fluids.ContainsKey(key[1..]))
            {
                return true;
            }

            return !Fluids.ContainsKey(key[1..]) || CheckForAmt(key[1..], amount, true);
        }


        /// <summary>
        /// Ends every pour at once, with the same events and rounding as PourList, using each
        /// container's default step. Destroyed targets are skipped, and the list is cleared in
        /// place.
        /// </summary>
        public void EmptyPourList()
        {
            foreach (FluidContainer p in GetPourIntoList)
            {
                if (p == null || !p.gameObject)
                {
                    continue;
                }

                if (p._isBeingPouredInto)
                {
                    foreach (IFluidEventReceiver r in _receivers)
                    {
                        r.OnEndPourInto(p);
                    }

                    foreach (IFluidEventReceiver r in p._receivers)
                    {
                        r.OnEndBeingPouredIn(this);
                    }
                }

                p._isBeingPouredInto = false;
                p.StopPourSound();

                if (!_failPourInto.Contains(p))
                {
                    if (infiniteSource)
                    {
                        p.RoundOff(singleFluid);
                    }
                    else
                    {
                        foreach (string s in pourableGo.RecentlyPoured)
                        {
                            p.RoundOff(s);
                            RoundOff(s);
                        }
                    }
                }
            }

            GetPourIntoList.Clear();
        }

        public void EmptyFailPourList()
        {
            _failPourInto.Clear();
        }

        public float FluidMl()
        {
            return _totalMl;
        }

        private void StartPourSound()
        {
            // Starts the looping sound only once, so the source can call this every frame.
            if (loopPourSound && loopSource && !loopSource.isPlaying)
            {
                loopSource.Play();
            }
        }

        private void StopPourSound()
        {
            if (loopPourSound && loopSource)
            {
                loopSource.Stop();
            }
        }

        private void OneShotPourSound()
        {
            if (!loopPourSound && oneShotSource && pourIntoSound)
            {
                oneShotSource.PlaySound(pourIntoSound);
            }
        }

        private void OneShotPourSound(AudioClip sound)
        {
            if (!loopPourSound && oneShotSource && sound)
            {
                oneShotSource.PlaySound(sound);
            }
        }

        /// <summary>
        /// Resets non-miscible tracking and hides the "NonMiscible" child of the indicator; it does
        /// nothing without an indicator.
        /// </summary>
        private void ClearNonMiscible()
        {
            if (!indicatorRenderer) return;
            
            _latestNonMiscFluid = "";
            _nonMiscCount = 0f;
            
            Transform t = indicatorRenderer.transform.Find("NonMiscible");
            if (t)
            {
                t.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Moves mL of the named fluid out of the mixed amounts into the separate non-miscible
        /// count and tints the "NonMiscible" child with a new material coloured for that fluid.
        /// With syncing true, amounts are left alone because the master's values arrive separately.
        /// It needs the fluid key already in Fluids and returns without moving anything if the
        /// child is missing.
        /// </summary>
        private void ApplyNonMiscible(string nonMiscFluid, float mL, bool syncing = false)
        {
            if (!indicatorRenderer) return;
            Transform t = indicatorRenderer.transform.Find("NonMiscible");
            if (!t) return;
            
            _latestNonMiscFluid = nonMiscFluid;
            if (!syncing)
            {
                Fluids[nonMiscFluid] -= mL;
                _totalMl -= mL;
                _nonMiscCount += mL;
            }

            Material m = new Material(FluidManager.Instance.GetColoredMaterial());
            if (FluidManager.Instance.GetFluid(nonMiscFluid).TryGetMaterialColor(out Color col))
            {
                m.color = col;
            }

            t.GetComponent<Renderer>().material = m;
            UpdateVisuals();
        }

        /// <summary>
        /// Moves 1 mL per call.
        /// </summary>
        public void ApplyNonMiscible(string nonMiscFluid)
        {
            ApplyNonMiscible(nonMiscFluid, 1f);
        }

        /// <summary>
        /// plusAmount asks about a prospective addition, and pour containers count their offset as
        /// contents. Example: maxMl 100, 98 mL held and offset 2 leave a residue of 0, so it is
        /// full.
        /// </summary>
        public bool IsFull(float plusAmount = 0)
        {
            float offset = 0;
            if (fillWithPour)
            {
                offset = _fillOffset;
            }

            float trueMl = FluidMl() + offset + plusAmount;
            float residue = maxMl - trueMl;
            return residue <= float.Epsilon;
        }

        //Use Epsilon floats to stop float inaccuracy
        public void AddFluid(string key, float mL, bool bypassDisable = false)
        {
            // If filling is disabled, can't add fluid, unless mL is negative (i.e. being removed)
            if (!GetFillingEnabled && !bypassDisable && mL >= 0)
            {
                return;
            }

            // Pour containers count the offset as contents, so they reach full earlier.
            float offset = 0;
            if (fillWithPour)
            {
                offset = _fillOffset;
            }

            float currentMl = FluidMl() + offset;
            // Full containers refuse additions but still accept removals. A null key still
            // refreshes visuals here, so an offset change made by AddOffset is drawn even at
            // capacity.
            if (currentMl >= maxMl && mL >= 0)
            {
                if (key == null)
                {
                    UpdateVisuals();
                }

                return;
            }

            // Fluids is null when fluid arrives before this component's Start has run, so the
            // setup runs first.
            if (Fluids == null)
            {
                Start();
            }

            // A null key only refreshes the display; AddOffset relies on this.
            if (key == null)
            {
                UpdateVisuals();
                return;
            }


            // A key carrying an empty brace pair is stored under the bare name.
            if (key.Contains("{}"))
            {
                key = key.Replace("{}", "");
            }


            if (_blackListSet.Contains(key) || (_whiteListSet.Count > 0 && !_whiteListSet.Contains(key)))
            {
                return;
            }


            // Clamps to the space left. Example: maxMl 100 with 95 mL held and mL 10 adds 5.
            // Removals are never clamped here.
            float addAmt = currentMl + mL > maxMl ? maxMl - currentMl : mL;
            if (Fluids != null && !Fluids.TryAdd(key, addAmt))
            {
                Fluids[key] += addAmt;
            }

            _totalMl += addAmt;

            if (loopPourSound && loopSource)
            {
                // Pitch follows the level before this addition, mapped from 0 to maxMl onto 0.6 to
                // 1.3; half full gives 0.95.
                loopSource.pitch = currentMl.Remap(0, maxMl, 0.6f, 1.3f);
            }
            else
            {
                // A fluid's own clip takes precedence over the container's pour sound. This plays
                // on every call that gets this far, removals included.
                if (FluidManager.Instance.GetFluid(key).TryGetCustomSound(out AudioClip customClip))
                {
                    OneShotPourSound(customClip);
                }
                else
                {
                    OneShotPourSound();
                }
            }

            // When the addition was clamped, the entry is snapped to the roundOffAmt step.
            if (Math.Abs(addAmt - mL) > Mathf.Epsilon)
            {
                RoundOff(key, 0);
            }
            else if (Fluids != null && Fluids[key] <= float.Epsilon)
            {
                _totalMl -= Fluids[key];
                Fluids.Remove(key);
            }


            // Objects tagged "funnel" use a wider band. With maxMl 50 the flag sets at 49 mL and
            // clears at 48 mL. Other containers set it when IsFull is true and clear it at maxMl
            // minus 1.
            if (gameObject.IsTaggedAs("funnel"))
            {
                if (GetFullPourBool)
                {
                    if (_totalMl <= maxMl - 2)
                    {
                        GetFullPourBool = false;
                    }
                }
                else if (_totalMl >= maxMl - 1)
                {
                    GetFullPourBool = true;
                }
            }
            else
            {
                if (GetFullPourBool)
                {
                    if (_totalMl <= maxMl - 1)
                    {
                        GetFullPourBool = false;
                    }
                }
                else if (IsFull())
                {
                    GetFullPourBool = true;
                }
            }


            // Restarts the timer that keeps RoundOffAll from running mid-pour.
            _lastAddedTime = 0;
            UpdateVisuals();
        }

        private readonly List<FluidManager.FluidRecipe> _mergeRecipeBuffer = new(4);

        /// <summary>
        /// Lists recipes whose tag matches, where an empty onTag matches any tag, and whose two
        /// ingredients are both present in at least the required amounts. Ingredients may be group
        /// names, which CheckForKey resolves to a present member. Duplicates are skipped.
        /// </summary>
        private void LookForMergesNonAlloc(string tagTest, List<FluidManager.FluidRecipe> results)
        {
            results.Clear();
            foreach (FluidManager.FluidRecipe r in FluidManager.Instance.fluidRecipes)
            {
                if (!string.IsNullOrEmpty(r.onTag) && !r.onTag.Equals(tagTest))
                {
                    continue;
                }

                if (!CheckForKey(r.fluidA, out string keyA) || !CheckForKey(r.fluidB, out string keyB) ||
                    !Fluids.TryGetValue(keyA, out float aAmt) ||
                    aAmt < r.mLFluidA || !Fluids.TryGetValue(keyB, out float bAmt) ||
                    bAmt < r.mLFluidB || results.Contains(r))
                {
                    continue;
                }

                results.Add(r);
            }
        }

        /// <summary>
        /// Removes the first customHint entry from a brace section and drops the braces if nothing
        /// else is left. Example: "water{customHint:x,temp:5}" becomes "water{temp:5}" and
        /// "water{customHint:x}" becomes "water". Input without braces is returned unchanged.
        /// </summary>
        private static string TrimCustomHintOut(string input)
        {
            int start = input.IndexOf("{", StringComparison.Ordinal);
            int end = input.LastIndexOf("}", StringComparison.Ordinal);
            if (start == -1 || end == -1)
            {
                return input;
            }

            string sub = input[(start + 1)..end];
            foreach (string s in sub.Split(',', StringSplitOptions.None))
            {
                if (!s.StartsWith("customHint:"))
                {
                    continue;
                }

                string replaced = sub.Replace(s, "").Replace(",,", ",").Trim(',');
                return string.IsNullOrWhiteSpace(replaced)
                    ? input[..start] + input[(end + 1)..]
                    : input[..start] + "{" + replaced + "}" + input[(end + 1)..];
            }

            return input;
        }

        /// <summary>
        /// Central refresh after any change. It sets up infinite sources, applies starting fluids
        /// and recipes, checks the pour setup, updates the hint, rebuilds indicator renderers and
        /// colour, scales the level and the non-miscible layer, and raises empty events. tagTest is
        /// passed to recipe matching.
        /// </summary>
        public void UpdateVisuals(string tagTest = "")
        {
            if (!gameObject)
            {
                return;
            }

            if (!oneShotSource)
            {
                TryGetComponent(out oneShotSource);
            }

            if (infiniteSource)
            {
                // Re-applied on every call, so an infinite source's amount is restored whenever
                // visuals refresh.
                maxMl = 1;
                fillWithPour = false;
                fillWithDropper = false;
                Fluids = new Dictionary<string, float>
                {
                    { TrimCustomHintOut(singleFluid), float.PositiveInfinity }
                };
            }
            else
            {
                if (startingFluids.Count > 0)
                {
                    Fluids = new Dictionary<string, float>();
                    foreach (FluidAndMl f in startingFluids)
                    {
                        Fluids.Add(f.fluidName, f.fluidMl);
                        _totalMl += f.fluidMl;
                    }

                    if (Application.isPlaying)
                    {
                        startingFluids = new List<FluidAndMl>();
                    }
                }

                // Hints are only for infinite sources; the flag is cleared on finite ones.
                if (displayHintText)
                {
                    displayHintText = false;
                }

                if (Fluids is { Count: > 0 })
                {
                    LookForMergesNonAlloc(tagTest, _mergeRecipeBuffer);
                    // Keeps applying recipes until none match, re-resolving keys each time because
                    // an earlier recipe can consume what a later one needs. Example: recipe A 10 +
                    // B 5 → C with A 25 and B 12 gives A 15, B 7, C 15, then A 5, B 2, C 30, and
                    // stops because A 5 is below 10.
                    while (_mergeRecipeBuffer.Count > 0)
                    {
                        for (int i = 0; i < _mergeRecipeBuffer.Count; i++)
                        {
                            FluidManager.FluidRecipe r = _mergeRecipeBuffer[i];

                            CheckForKey(r.fluidA, out string keyA);
                            CheckForKey(r.fluidB, out string keyB);

                            if (!Fluids.TryGetValue(keyA, out float aAmt) || aAmt < r.mLFluidA ||
                                !Fluids.TryGetValue(keyB, out float bAmt) || bAmt < r.mLFluidB)
                            {
                                continue;
                            }

                            Fluids[keyA] -= r.mLFluidA;
                            Fluids[keyB] -= r.mLFluidB;

                            // The output amount equals the inputs' sum, so the total is unchanged
                            // by a merge.
                            float addAmt = r.mLFluidA + r.mLFluidB;
                            if (!Fluids.TryAdd(r.output, addAmt))
                            {
                                Fluids[r.output] += addAmt;
                            }

                            if (Fluids[keyA] <= float.Epsilon)
                            {
                                _totalMl -= Fluids[keyA];
                                Fluids.Remove(keyA);
                            }

                            // When both ingredients resolve to the same key, the entry may already
                            // have been removed above, so it is not looked up again.
                            if (keyA != keyB && Fluids[keyB] <= float.Epsilon)
                            {
                                _totalMl -= Fluids[keyB];
                                Fluids.Remove(keyB);
                            }

                            r.onRecipe.Invoke(r);
                        }

                        LookForMergesNonAlloc(tagTest, _mergeRecipeBuffer);
                    }
                }
            }

            // Missing pour settings are logged and the feature is turned off so Update and
            // AddFluid do not use them.
            if (fillWithPour)
            {
                if (pourStep <= 0)
                {
                    Debug.LogError(name + " is missing pourStep");
                    fillWithPour = false;
                }
                else if (loopPourSound && !loopSource)
                {
                    Debug.LogError(name + " is missing AudioSource for looping");
                    loopPourSound = false;
                }
            }

            if (infiniteSource && displayHintText)
            {
                // Only outside play mode, objects whose name contains "Reagent" are renamed after
                // their fluid's internal name.
                if (!Application.IsPlaying(gameObject) && gameObject.name.Contains("Reagent"))
                {
                    gameObject.name = "Reagent" + FluidManager.Instance.GetFluid(singleFluid).GetInternalName()
                        .ToUpper();
                }

                if (!hint)
                {
                    Debug.LogError(name + "'s hint TMPro is not defined");
                }
                else
                {
                    // Passes the fluid's translation to SELSABEXTranslationHandler.Translate for
                    // the hint text.
                    SELSABEXTranslationHandler.Translate(hint, FluidManager.Instance.GetFluid(singleFluid)
                        .GetTranslation());
                }

                if (hint && !hint.enabled)
                {
                    hint.enabled = true;
                }
            }
            else if (hint && hint.enabled)
            {
                hint.enabled = false;
            }

            _extraRenderers ??= new List<GameObject>();

            // Extra renderers are cloned anew on each refresh, so the previous clones are
            // destroyed first.
            foreach (GameObject g in _extraRenderers)
            {
                DestroyImmediate(g);
            }

            _extraRenderers.Clear();

            //Configure pour
            if (canInfinitePour || canPour)
            {
                // Caches the stream particles and their main module for Update; pourableGo must
                // hold a ParticleSystem in its children.
                if (pourableGo)
                {
                    _pouringParticles = pourableGo.GetComponentInChildren<ParticleSystem>();
                    _pourPartMain = _pouringParticles.main;
                }
            }


            //Configure indicator renderer
            if (indicatorRenderer)
            {
                // Falls back to scaling when the indicator has no SkinnedMeshRenderer.
                if (blendIndicator)
                {
                    if (!_skinnedIndicator)
                    {
                        _skinnedIndicator = indicatorRenderer.GetComponent<SkinnedMeshRenderer>();
                    }

                    if (!_skinnedIndicator)
                    {
                        blendIndicator = false;
                    }
                }


                Vector3 originalScale = indicatorRenderer.transform.localScale;

                // An empty container resets the level to its minimum, hides the indicator and
                // clears any breakable item's liquid material.
                if (Fluids == null || Fluids.Count == 0)
                {
                    if (blendIndicator)
                    {
                        _skinnedIndicator.SetBlendShapeWeight(0, invertBlendShape ? 100 : 0);
                    }
                    else
                    {
                        indicatorRenderer.transform.localScale =
                            new Vector3(originalScale.x, minIndicatorHeight, originalScale.z);
                    }

                    indicatorRenderer.gameObject.SetActive(false);

                    if (TryGetComponent(out BreakableItem item))
                    {
                        item.SetLiquidMaterial(null);
                    }

                    latestMat = null;
                }
                else
                {
                    indicatorRenderer.gameObject.SetActive(true);

                    float offset = 0;
                    float trueMl = 0;

                    // The colour material is created once and reused; its colour is rewritten on
                    // each refresh.
                    if (!_indicatorMaterial)
                    {
                        _indicatorMaterial = new Material(FluidManager.Instance.GetColoredMaterial());
                    }

                    Material color = _indicatorMaterial;

                    if (!infiniteSource)
                    {
                        if (fillWithPour)
                        {
                            offset = _fillOffset;
                        }

                        float r = 0;
                        float g = 0;
                        float b = 0;
                        float a = 0;

                        // Colour is the volume-weighted mean of fluid colours. Example: 30 mL of
                        // (1,0,0,1) and 10 mL of (0,0,1,1) give (0.75,0,0.25,1). Fluids without a
                        // material colour instead get a cloned indicator using their own material,
                        // while still adding to the volume.
                        foreach (string key in Fluids.Keys)
                        {
                            if (FluidManager.Instance.GetFluid(key).TryGetMaterialColor(out Color fluidColor))
                            {
                                r += fluidColor.r * Fluids[key];
                                g += fluidColor.g * Fluids[key];
                                b += fluidColor.b * Fluids[key];
                                a += fluidColor.a * Fluids[key];
                            }
                            else
                            {
                                _extraRenderers.Add(Instantiate(indicatorRenderer.gameObject,
                                    indicatorRenderer.transform.parent));
                                _extraRenderers[^1].GetComponent<Renderer>().material =
                                    FluidManager.Instance.GetFluid(key).GetMaterial();
                            }

                            trueMl += Fluids[key];
                        }

                        color.color = new Color(r / trueMl, g / trueMl, b / trueMl, a / trueMl);
                    }
                    else
                    {
                        // For an infinite source, 1 mL against its maxMl of 1 draws a full
                        // indicator in the fluid's own material.
                        trueMl = 1;
                        color = FluidManager.Instance.GetFluid(singleFluid).GetMaterial();
                    }

                    if (trueMl + offset > maxMl)
                    {
                        Debug.LogError(name + " contains more fluid than it can hold");
                    }

                    indicatorRenderer.material = color;

                    // Weight runs from 0 to 100 over 0 to maxMl, or the reverse when inverted.
                    // Example: 25 of 100 mL gives 25, or 75 when inverted.
                    if (blendIndicator)
                    {
                        _skinnedIndicator.SetBlendShapeWeight(0,
                            invertBlendShape
                                ? Mathf.Clamp((trueMl + offset).Remap(0, maxMl, 100, 0), 0,
                                    100)
                                : Mathf.Clamp((trueMl + offset).Remap(0, maxMl, 0, 100), 0,
                                    100));
                    }
                    else
                    {
                        // Height is interpolated between the two scales. Example: min 0.1, max 1
                        // and 25 of 100 mL give 0.325.
                        indicatorRenderer.transform.localScale = new Vector3(originalScale.x,
                            Mathf.Clamp((trueMl + offset).Remap(0, maxMl, minIndicatorHeight, maxIndicatorHeight),
                                minIndicatorHeight, maxIndicatorHeight),
                            originalScale.z);
                    }

                    if (TryGetComponent(out BreakableItem b2))
                    {
                        b2.SetLiquidMaterial(color);
                    }

                    latestMat = color;
                }

                // The non-miscible layer's height is its share of the remaining total. Example: 5
                // mL set aside over 20 mL gives 0.25. It collapses to zero when the total is zero.
                Transform t = indicatorRenderer.transform.Find("NonMiscible");
                if (t)
                {
                    if (_nonMiscCount > 0f)
                    {
                        float ml = FluidMl();
                        t.localScale = ml > 0f 
                                           ? new Vector3(1, _nonMiscCount / ml, 1) 
                                           : Vector3.zero;
                        
                        if (!t.gameObject.activeSelf)
                        {
                            t.gameObject.SetActive(true);
                        }
                    } else if (t.gameObject.activeSelf)
                    {
                        t.gameObject.SetActive(false);
                    }
                }
            }

            _skinnedIndicator = null;

            // onEmpty and receivers fire only on the change to empty. The flag starts true, so a
            // container that begins empty does not fire.
            if (Fluids is { Count: 0 })
            {
                if (_iKnowImEmpty)
                {
                    return;
                }

                _iKnowImEmpty = true;
                onEmpty.Invoke();
                foreach (IFluidEventReceiver r in _receivers)
                {
                    r.OnEmpty();
                }
            }
            else
            {
                _iKnowImEmpty = false;
            }
        }

        /// <summary>
        /// Converts fluid at a rate of mL over time seconds and is meant to be called each frame.
        /// Example: mL 10, time 5 and deltaTime 0.02 move 0.04 mL, capped by what toRemove holds.
        /// It bypasses the filling-disabled flag, and with an empty toRemove it only adds.
        /// </summary>
        public void Replace(string toAdd, string toRemove, float mL, float time)
        {
            bool shouldRemove = !string.IsNullOrEmpty(toRemove);
            if (shouldRemove && !Fluids.ContainsKey(toRemove))
            {
                return;
            }

            float mlToAdd = mL / time * Time.deltaTime;
            if (shouldRemove)
            {
                if (Fluids[toRemove] < mlToAdd)
                {
                    mlToAdd = Fluids[toRemove];
                }

                AddFluid(toRemove, -mlToAdd, true);
            }

            AddFluid(toAdd, mlToAdd, true);
        }

        /// <summary>
        /// Tracks whether onEmpty has already fired for the current empty state.
        /// </summary>
        private bool _iKnowImEmpty = true;

        /// <summary>
        /// Key under which GetData's value is published.
        /// </summary>
        public string GetKey()
        {
            return "reagent";
        }

        /// <summary>
        /// The offset accumulates and is counted as contents by IsFull, AddFluid and the indicator.
        /// The zero-mL call only refreshes visuals and is skipped while filling is disabled.
        /// </summary>
        public void AddOffset(float addedOffset)
        {
            _fillOffset += addedOffset;
            AddFluid(null, 0f);
        }

        /// <summary>
        /// An infinite source reports its trimmed fluid name, and a container with exactly one
        /// fluid reports that key. Empty or mixed containers report "empty_or_mixed".
        /// </summary>
        public object GetData()
        {
            return infiniteSource
                ? TrimCustomHintOut(singleFluid)
                : Fluids.Count switch
                {
                    1 => Fluids.Keys.First(),
                    _ => "empty_or_mixed"
                };
        }


        private void RoundOffWithGrab(Hand h, Grabbable g)
        {
            RoundOffAll();
        }

        /// <summary>
        /// Snaps every fluid that is not a whole multiple of roundOffAmt, comparing at a scale of
        /// 100. Example: with step 1, 12.4 gives 1240 % 100 = 40, so it is rounded to 12. A copy is
        /// enumerated because RoundOff edits Fluids.
        /// </summary>
        private void RoundOffAll()
        {
            if (infiniteSource || _lastAddedTime < 0.5f)
            {
                return;
            }

            foreach (KeyValuePair<string, float> currFluid in new Dictionary<string, float>(Fluids).Where(fluid =>
                         !(Mathf.Abs((fluid.Value * 100) % (roundOffAmt * 100)) <=
                           float.Epsilon)))
            {
                Debug.Log(currFluid.Key + ": " + (Mathf.Abs(currFluid.Value * 100 % (roundOffAmt * 100)) <= float.Epsilon));
                RoundOff(currFluid.Key);
            }
        }

        /// <summary>
        /// A step of 0 means roundOffAmt. Example: 12.6 with step 0.5 gives round(25.2) × 0.5 =
        /// 12.5. Entries left at or below zero are removed, and the total is re-summed from Fluids.
        /// </summary>
        public void RoundOff(string fluid, float toNearest = 0)
        {
            if (!Fluids.ContainsKey(fluid))
            {
                return;
            }

            if (toNearest.Equals(0))
            {
                toNearest = roundOffAmt;
            }

            // For pour containers, a non-positive step leaves amounts untouched.
            if (fillWithPour && toNearest <= 0)
            {
                return;
            }

            float newAmt = Mathf.Round(Fluids[fluid] / toNearest) * toNearest;
            Fluids[fluid] = newAmt;

            if (Fluids[fluid] <= float.Epsilon)
            {
                Fluids.Remove(fluid);
            }

            float newMl = Fluids.Sum(f => f.Value);

            _totalMl = newMl;


            UpdateVisuals();
        }


        /// <summary>
        /// Sums density times mL; fluids without a density add nothing, and infinite sources weigh
        /// nothing.
        /// </summary>
        public float GetMass()
        {
            float mass = 0;
            if (infiniteSource)
            {
                return mass;
            }

            foreach (string key in Fluids.Keys)
            {
                
                if (FluidManager.Instance.GetFluid(key).TryGetDensity(out float d))
                {
                    mass += d * Fluids[key];
                }
            }

            return mass;
        }

        /// <summary>
        /// Data comes as label and value pairs; the entry after "Fluid" becomes the source's fluid,
        /// and visuals are rebuilt from it.
        /// </summary>
        public void AcceptReplicationData(string[] data)
        {
            if (infiniteSource)
            {
                for (int i = 0; i < data.Length; i++)
                {
                    if (data[i].Equals("Fluid"))
                    {
                        singleFluid = data[i + 1];
                    }
                }
            }

            UpdateVisuals();
        }

        /// <summary>
        /// Writes and reads must stay in the same order: filling flag, emptying flag, non-miscible
        /// count. Infinite sources send and read nothing. Fluid amounts are not streamed here; they
        /// come through the sync_fluid telegram.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (infiniteSource)
            {
                return;
            }

            if (stream.IsWriting)
            {
                stream.SendNext(GetFillingEnabled);
                stream.SendNext(GetEmptyingEnabled);
                stream.SendNext((_nonMiscCount));
            }
            else
            {
                GetFillingEnabled = (bool)stream.ReceiveNext();
                GetEmptyingEnabled = (bool)stream.ReceiveNext();
                
                _nonMiscCount = (float)stream.ReceiveNext();
            }
        }

        /// <summary>
        /// Handler delegate types must match the arguments passed to SendTelegram: a Player for the
        /// request, and the eight values in ProcessSyncRequest's order for the reply.
        /// </summary>
        public void LazyRegister()
        {
            if (!photonView)
            {
                return;
            }

            Telegram.Register("request_sync_fluid", photonView, (Action<Player>)ProcessSyncRequest);
            Telegram.Register("sync_fluid", photonView, (Action<int[], float[], string[], bool, bool, float, string, float>)ReceiveSyncData);
        }


        /// <summary>
        /// When the component is disabled, calls Awake directly, which starts the sync request
        /// coroutine if a PhotonView exists.
        /// </summary>
        public void OnPhotonInstantiate(PhotonMessageInfo info)
        {
            if (!enabled)
            {
                Awake();
            }
        }

        /// <summary>
        /// Same as OnPhotonInstantiate, for initialisation outside Photon instantiation.
        /// </summary>
        public void Init()
        {
            if (!enabled)
            {
                Awake();
            }
        }

        /// <summary>
        /// Without a PhotonView the container stays local and requests no state.
        /// </summary>
        private void Awake()
        {
            if (!photonView)
            {
                return;
            }

            StartCoroutine(RequestWhenReady());
        }


        /// <summary>
        /// Waits until the client is in a room; only a non-master client then asks the master for
        /// the current contents.
        /// </summary>
        private IEnumerator RequestWhenReady()
        {
            yield return new WaitUntil(() => PhotonNetwork.InRoom);
            if (!PhotonNetwork.IsMasterClient)
            {
                if (photonView)
                {
                    photonView.SendTelegram("request_sync_fluid", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer);
                }
            }
        }

        /// <summary>
        /// Flattens Fluids into parallel arrays of fluid index, amount and brace content, and sends
        /// them with the flags, non-miscible state and total to the requesting player only.
        /// Example: key "salt{temp:5}" splits into "salt", "temp:5" and an empty string, so
        /// "temp:5" is sent.
        /// </summary>
        private void ProcessSyncRequest(Player player)
        {
            if (Fluids == null)
            {
                return;
            }

            if (!PhotonNetwork.IsMasterClient)
            {
                Debug.LogError($"Tried to process request from {player} while not on  master! Aborting...");
                return;
            }

            int[] indexList = new int[Fluids.Count];
            float[] amountList = new float[Fluids.Count];
            string[] initDataList = new string[Fluids.Count];
            int loopCount = 0;
            foreach (KeyValuePair<string, float> kvp in Fluids)
            {
                indexList[loopCount] = FluidManager.Instance.GetFluid(kvp.Key).index;
                amountList[loopCount] = kvp.Value;
                // Only keys ending in a closing brace carry init data; others send an empty
                // string.
                initDataList[loopCount] = kvp.Key.EndsWith("}") ? kvp.Key.Split('{', '}')[1] : "";
                loopCount++;
            }

            photonView.SendTelegram("sync_fluid", player, indexList, amountList, initDataList, GetFillingEnabled, GetEmptyingEnabled, _nonMiscCount, _latestNonMiscFluid, _totalMl);
        }


        private void ReceiveSyncData(int[] indexList, float[] amountList, string[] initDataList, bool toFill,
            bool toEmpty, float nMCount, string latestNm, float totMl)
        {
            if (indexList != null)
            {
                Dictionary<string, float> newFluidList = new Dictionary<string, float>();
                for (int i = 0; i < indexList.Length; i++)
                {
                    // Keys are rebuilt by appending the init data wrapped in braces, matching the
                    // key held by the master.
                    newFluidList.Add(FluidManager.Instance.GetFluid(indexList[i]) +
                                     (string.IsNullOrEmpty(initDataList[i]) ? "" : "{" + initDataList[i] + "}"),
                        amountList[i]);
                }

                if (!newFluidList.Equals(Fluids))
                {
                    Fluids = newFluidList;
                }

                // Infinite sources take their fluid from the first entry, always wrapped in
                // braces; AddFluid strips an empty brace pair when the name is later used as a
                // key.
                if (infiniteSource && Fluids.Count > 0)
                {
                    string f = FluidManager.Instance.GetFluid(indexList[0]);
                    string initData = initDataList[0];
                    singleFluid = f + "{" + initData + "}";
                }
            }

            GetEmptyingEnabled = toEmpty;
            GetFillingEnabled = toFill;
            
            // Recolours the non-miscible layer without moving amounts. The count itself arrives
            // through OnPhotonSerializeView, and nMCount is used here only as a condition.
            if (!string.IsNullOrEmpty(latestNm) && nMCount > 0)
            {
                ApplyNonMiscible(latestNm, 0f, true);
            }

            // The total is taken from the master rather than summed, so it stays reduced by
            // amounts set aside as non-miscible.
            _totalMl = totMl;

            UpdateVisuals();
        }


        /// <summary>
        /// Inspector button that logs each fluid's amount, the total and the full state.
        /// </summary>
        [Button]
        private void DebugCurrentFluids()
        {
            string message = "";
            if (Fluids is { Count: > 0 })
            {
                message += $"Fluids for \"{gameObject.name}\":\n";
                message = Fluids.Aggregate(message,
                    (current, f) => current + $"{f.Key}: {f.Value}mL, ");
                message += $"Total: {_totalMl}, Full: {IsFull()}";
            }
            else
            {
                message += $"No fluids found for \"{gameObject.name}\", Total: {_totalMl}, Full: {IsFull()}";
            }

            Debug.Log(message + "\n");
        }

        /// <summary>
        /// Inspector button that logs the current pour targets and the failed targets.
        /// </summary>
        [Button]
        private void DebugPourIntoLists()
        {
            string message = "";

            if (GetPourIntoList is { Count: > 0 })
            {
                message += "Pouring into: ";
                message = GetPourIntoList.Aggregate(message,
                    (current, p) => current + $"{p.gameObject.name}, ");
            }
            else
            {
                message += "No containers to pour into";
            }

            if (_failPourInto is { Count: > 0 })
            {
                message += "\nTo full to pour into: ";
                message = _failPourInto.Aggregate(message,
                    (current, p) => current + $"{p.gameObject.name}, ");
            }
            else
            {
                message += "\nNo containers too full to pour into";
            }

            Debug.Log(message + "\n");
        }

        /// <summary>
        /// Serializable name and amount pair used for starting fluids and the pour snapshot;
        /// FormerlySerializedAs keeps data saved under the old field name.
        /// </summary>
        [Serializable]
        public struct FluidAndMl
        {
            public string fluidName;
            [FormerlySerializedAs("fluidML")] public float fluidMl;
        }
    }
}
