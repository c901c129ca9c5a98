/*
 * Holds the scene-wide fluid registry and plays the effects for emptied containers. Awake numbers
 * the serialized fluids and indexes them by internal name and by position. It also builds lookup
 * dictionaries for fluid groups and filtration pairs. Lookups by index or by a "name{data}" string
 * fall back to genericFluid when they miss. A liquid fall event from FluidContainer goes out to
 * all clients as a view ID. Each client then plays particles and a sound at the container's lowest
 * emptying point and resets the container. ExecuteAlways also runs Awake in the editor, which is
 * why LazyRegister registers only while playing.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Events;
using BrabeMex.Misc;
using BrabeMex.Misc.Tags;
using BrabeMex.Multiplayer;
using BrabeMex.Stations_and_Stands;
using static TelegramSystem.PhotonViewExtension;

namespace BrabeMex.Fluids
{
    [ExecuteAlways]
    public sealed class FluidManager : MonoBehaviourPun, ILazyTelegram
    {
        /// <summary>
        /// Dictionary.Add throws on a repeated key, so every fluid's internal name must be unique,
        /// and the same holds for group tags and filter inputs below.
        /// </summary>
        private readonly Dictionary<string, Fluid> _fluidCache = new();
        public readonly Dictionary<string, string[]> FluidGroupingCache = new();
        public readonly Dictionary<string, string> FluidFilterCache = new();

        [SerializeField] private Fluid[] fluids;
        public FluidRecipe[] fluidRecipes;
        [SerializeField] private FluidGrouping[] fluidGrouping;
        [SerializeField] private FluidFiltration[] fluidFiltrationSet;
        [SerializeField] private Material genericFluidMaterial;
        [SerializeField] private AudioClip fluidEmptySound;
        public Fluid genericFluid;

        /// <summary>
        /// Parallel to the fluids array: slot i holds the name of fluids[i], matching the index
        /// written into that fluid.
        /// </summary>
        private string[] _fluidCacheByInt;
        private ParticleSystem _liquidParticles;
        private ParticleSystemRenderer _liquidParticleRenderer;

        public static FluidManager Instance { get; private set; }

        public void LazyRegister()
        {
            if (Application.isPlaying) Telegram.Register("fluid_empty_fall", photonView, new System.Action<int>(DoLiquidFallRPC));
        }

        public void Awake()
        {
            // A newly awakened manager destroys the previous instance's component and becomes the
            // singleton.
            if (Instance && Instance != this) Destroy(Instance);
            Instance = this;

            // The caches are cleared first so Awake can run again from Alphabetize without Add
            // throwing on duplicates.
            _fluidCache.Clear();
            _fluidCacheByInt = new string[fluids.Length];
            FluidGroupingCache.Clear();
            FluidFilterCache.Clear();

            for (var i = 0; i < fluids.Length; i++)
            {
                var fluid = fluids[i];
                fluid.index = i;
                _fluidCache.Add(fluid.GetInternalName(), fluid);
                _fluidCacheByInt[i] = fluid.GetInternalName();
            }

            foreach (var fluidGroup in fluidGrouping)
                FluidGroupingCache.Add(fluidGroup.groupTag, fluidGroup.values);

            foreach (var fluidFilter in fluidFiltrationSet)
                FluidFilterCache.Add(fluidFilter.input, fluidFilter.output);

            // A ParticleSystem is expected on this object, and its renderer is kept so each pour
            // can swap in the container's material.
            _liquidParticles = GetComponent<ParticleSystem>();
            _liquidParticleRenderer = _liquidParticles.GetComponent<ParticleSystemRenderer>();
        }

        public string GetFluid(int index)
        {
            // With three fluids, index 2 returns the third name, while index 3 logs an error and
            // returns the generic fluid's name.
            if (_fluidCacheByInt.Length > index) return _fluidCacheByInt[index];
            Debug.LogError($"Fluid index {index} out of range, returning generic fluid");
            return genericFluid.GetInternalName();
        }

        public Fluid GetFluid(string nameAndData)
        {
            // "name{data}" splits into "name", "data" and an empty tail; the part after the brace
            // goes to Initialize, and a plain "name" gives one piece and returns the cached fluid
            // as is.
            var splits = nameAndData.Split('{', '}');
            var key = splits[0];
            if (_fluidCache.TryGetValue(key, out var fluidRef))
            {
                if (splits.Length <= 1) return fluidRef;
                return fluidRef.Initialize(splits[1]);
            }

            // Unknown names return genericFluid itself.
            return genericFluid;
        }

        public Material GetColoredMaterial()
        {
            // Each call builds a new Material from the shared one, so recolouring it leaves
            // genericFluidMaterial unchanged.
            return new Material(genericFluidMaterial);
        }

        public Material GetColoredMaterial(Color color)
        {
            return new Material(genericFluidMaterial)
            {
                color = color
            };
        }

        /// <summary>
        ///     DEV: Alphabetize fluids list
        /// </summary>
        public void Alphabetize()
        {
            // After the ordinal sort, Awake rebuilds every cache and renumbers the fluids, so
            // previously used integer indexes can point to different fluids.
            Array.Sort(fluids, (x, y) => string.CompareOrdinal(x.GetInternalName(), y.GetInternalName()));
            Awake();
        }

        private void OnEnable()
        {
            // These are static events, so subscribing only while enabled keeps a disabled manager
            // from handling falls.
            FluidContainer.OnLiquidFall += OnLiquidFall;
            FluidContainer.SinglePlayerOnLiquidFall += SingleplayerOnLiquidFall;
        }

        private void OnDisable()
        {
            FluidContainer.OnLiquidFall -= OnLiquidFall;
            FluidContainer.SinglePlayerOnLiquidFall -= SingleplayerOnLiquidFall;
        }

        private void OnLiquidFall(int id)
        {
            // RpcTarget.All includes the sender, so the local effects also run through
            // DoLiquidFallRPC.
            photonView.SendTelegram("fluid_empty_fall", RpcTarget.All, id);
        }

        private void DoLiquidFallRPC(int id)
        {
            var photonViewScript = PhotonNetwork.GetPhotonView(id);
            // An ID with no matching view is ignored, and the single-player path ignores a missing
            // container.
            if (!photonViewScript) return;
            var photonFluidManager = photonViewScript.GetComponent<FluidContainer>();
            SingleplayerOnLiquidFall(photonFluidManager);
        }

        private void SingleplayerOnLiquidFall(FluidContainer fluidContainer)
        {
            if (!fluidContainer) return;
            var emptyPos = fluidContainer.transform.position;

            // The emptying point starts at the container's position and moves to
            // emptyingTransform; with emptyBothSides the lower transform wins, so heights 1.2 and
            // 1.0 pick the second one.
            if (fluidContainer.emptyingTransform)
            {
                emptyPos = fluidContainer.emptyingTransform.position;

                if (fluidContainer.emptyBothSides && fluidContainer.emptyingTransform2)
                    if (fluidContainer.emptyingTransform2.position.y <
                        fluidContainer.emptyingTransform.position.y)
                        emptyPos = fluidContainer.emptyingTransform2.position;
            }

            // Custom emptying particles take priority; otherwise the shared particle system moves
            // to the emptying point and uses the container's latest material.
            if (fluidContainer.HasCustomEmptyingParticles())
            {
                if (!fluidContainer.useCustomEmptyingMaterial)
                    fluidContainer.SetCustomEmptyMaterial(fluidContainer.latestMat);

                fluidContainer.GetCustomEmptyingParticles().Play();
            }
            else if (_liquidParticles && fluidContainer.latestMat)
            {
                _liquidParticles.transform.position = emptyPos;
                _liquidParticleRenderer.material = fluidContainer.latestMat;
                _liquidParticles.Play();
            }


            // The container's own sound overrides the default; it plays through LazySoundSystem
            // when present, otherwise through an AudioSource on the container.
            var clip = fluidEmptySound;
            if (fluidContainer.customEmptyingSound) clip = fluidContainer.customEmptyingSound;

            if (clip)
            {
                if (LazySoundSystem.Instance)
                    LazySoundSystem.PlaySound(clip, "default", emptyPos);
                else
                {
                    if (fluidContainer.TryGetComponent<AudioSource>(out var fcAudioSource))
                        fcAudioSource.PlayOneShot(clip);
                    else
                        Debug.LogError("No audio source found for LiquidEmpty");
                }
                    
            }
            // The container is reset only after its effects have been started.
            fluidContainer.Reset();
        }

        /// <summary>
        /// Each input name maps to one output name in FluidFilterCache.
        /// </summary>
        [Serializable]
        public struct FluidFiltration
        {
            public string input;
            public string output;
        }

        /// <summary>
        /// A group tag maps to its list of fluid names in FluidGroupingCache.
        /// </summary>
        [Serializable]
        public struct FluidGrouping
        {
            public string groupTag;
            public string[] values;
        }

        /// <summary>
        /// Holds data only: two input fluids with millilitre amounts, an output name, a tag and an
        /// event that receives the recipe.
        /// </summary>
        [Serializable]
        public struct FluidRecipe
        {
            public string output;
            public string fluidA;
            public float mLFluidA;
            public string fluidB;
            public float mLFluidB;
            public string onTag;
            public UnityEvent<FluidRecipe> onRecipe;
        }
    }
}
