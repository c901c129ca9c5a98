/*
 * Builds ready-made BlendShapeAnimator entries and fills animators with them. Presets makes one
 * entry per blend shape name with fixed timing and weight values and a curve from Curves.
 * Utilities checks candidate names, often taken from CommonBlendShapeNames, against the names the
 * animator reports as available, then appends an entry for each match to animationEntries. The
 * Setup methods and AddEntriesFromPreset end with InitializeAnimator. The Apply methods and the
 * CreateSynchronized methods do not call it, and the CreateSynchronized methods return their entry
 * without adding it. Entries built from a BlendShapeAnimationPreset asset get their own copy of
 * its curve.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BRATAREL
{
    /// <summary>
    /// Provides predefined animation presets and utility methods for BlendShapeAnimator
    /// </summary>
    public static class BlendShapeAnimatorPresets
    {
        #region Predefined Presets

        /// <summary>
        /// Static preset configurations for common blendshape animations
        /// </summary>
        public static class Presets
        {
            /// <summary>
            /// Creates a preset for facial breathing animation (smooth, slow)
            /// </summary>
            public static BlendShapeAnimator.BlendShapeAnimationEntry CreateBreathingPreset(string blendShapeName)
            {
                // Breathing uses a 3 second base interval and a low ceiling of 15, far below the
                // 100 used for blinking. noiseScale is not set, so it keeps whatever default the
                // entry type gives it.
                return new BlendShapeAnimator.BlendShapeAnimationEntry
                {
                    label = "Breathing",
                    blendShapeName = blendShapeName,
                    baseInterval = 3.0f,
                    intervalRandomness = 0.3f,
                    maxWeight = 15,
                    minWeight = 0,
                    power = 0.8f,
                    smoothTime = 0.5f,
                    animationCurve = Curves.CreateBreathingCurve(),
                    isActive = true,
                    phaseOffset = 0f,
                    useNoiseAnimation = false
                };
            }

            /// <summary>
            /// Creates a preset for micro-expressions (quick, subtle)
            /// </summary>
            public static BlendShapeAnimator.BlendShapeAnimationEntry CreateMicroExpressionPreset(string blendShapeName)
            {
                // Micro expressions have the longest base interval here (8) and the largest
                // randomness (2.0). The plateau in their curve holds the peak for the middle 40%
                // of each cycle.
                return new BlendShapeAnimator.BlendShapeAnimationEntry
                {
                    label = "Micro Expression",
                    blendShapeName = blendShapeName,
                    baseInterval = 8.0f,
                    intervalRandomness = 2.0f,
                    maxWeight = 25,
                    minWeight = 0,
                    power = 0.6f,
                    smoothTime = 0.3f,
                    animationCurve = Curves.CreateMicroExpressionCurve(),
                    isActive = true,
                    phaseOffset = 0f,
                    useNoiseAnimation = false
                };
            }

            /// <summary>
            /// Creates a preset for nervous twitching (quick, sharp)
            /// </summary>
            public static BlendShapeAnimator.BlendShapeAnimationEntry CreateNervousTwitchPreset(string blendShapeName)
            {
                // Twitching pairs a short smoothTime of 0.1, second only to blinking's 0.05, with
                // power 1.2, the only power above 1 among these presets.
                return new BlendShapeAnimator.BlendShapeAnimationEntry
                {
                    label = "Nervous Twitch",
                    blendShapeName = blendShapeName,
                    baseInterval = 2.0f,
                    intervalRandomness = 1.0f,
                    maxWeight = 40,
                    minWeight = 0,
                    power = 1.2f,
                    smoothTime = 0.1f,
                    animationCurve = Curves.CreateNervousTwitchCurve(),
                    isActive = true,
                    phaseOffset = 0f,
                    useNoiseAnimation = false
                };
            }

            /// <summary>
            /// Creates a preset for natural noise-based animation (organic movement)
            /// </summary>
            public static BlendShapeAnimator.BlendShapeAnimationEntry CreateNaturalNoisePreset(string blendShapeName)
            {
                // This is the only preset with noise enabled and the only one that sets
                // noiseScale. Its label embeds the blend shape name, unlike the fixed labels of
                // the others, so entries made for many shapes stay distinguishable.
                // intervalRandomness is 0 and the curve is the identity line from (0,0) to (1,1).
                return new BlendShapeAnimator.BlendShapeAnimationEntry
                {
                    label = "Natural Noise - " + blendShapeName,
                    blendShapeName = blendShapeName,
                    baseInterval = 1.0f,
                    intervalRandomness = 0f,
                    maxWeight = 100,
                    minWeight = 0,
                    power = 0.7f,
                    smoothTime = 0.4f,
                    animationCurve = AnimationCurve.Linear(0, 0, 1, 1),
                    isActive = true,
                    phaseOffset = 0f,
                    useNoiseAnimation = true,
                    noiseScale = 0.5f
                };
            }

            /// <summary>
            /// Creates a preset for blinking animation
            /// </summary>
            public static BlendShapeAnimator.BlendShapeAnimationEntry CreateBlinkingPreset(string blendShapeName)
            {
                // Blinking shares maxWeight 100 with the noise preset and has the shortest
                // smoothTime of all, 0.05.
                return new BlendShapeAnimator.BlendShapeAnimationEntry
                {
                    label = "Blinking",
                    blendShapeName = blendShapeName,
                    baseInterval = 4.0f,
                    intervalRandomness = 1.0f,
                    maxWeight = 100,
                    minWeight = 0,
                    power = 1.0f,
                    smoothTime = 0.05f,
                    animationCurve = Curves.CreateBlinkingCurve(),
                    isActive = true,
                    phaseOffset = 0f,
                    useNoiseAnimation = false
                };
            }

            /// <summary>
            /// Creates a preset for subtle head movement animation
            /// </summary>
            public static BlendShapeAnimator.BlendShapeAnimationEntry CreateHeadMovementPreset(string blendShapeName)
            {
                // Head movement has the lowest power (0.5) and the longest smoothTime (0.8), and
                // its curve swings below zero during each cycle.
                return new BlendShapeAnimator.BlendShapeAnimationEntry
                {
                    label = "Head Movement",
                    blendShapeName = blendShapeName,
                    baseInterval = 6.0f,
                    intervalRandomness = 1.5f,
                    maxWeight = 30,
                    minWeight = 0,
                    power = 0.5f,
                    smoothTime = 0.8f,
                    animationCurve = Curves.CreateHeadMovementCurve(),
                    isActive = true,
                    phaseOffset = 0f,
                    useNoiseAnimation = false
                };
            }
        }

        #endregion

        #region Animation Curves

        /// <summary>
        /// Predefined animation curves for different types of movements
        /// </summary>
        public static class Curves
        {
            /// <summary>
            /// Creates a smooth breathing curve (slow peak, gradual ascent/descent)
            /// </summary>
            public static AnimationCurve CreateBreathingCurve()
            {
                // Every key here and in the curves below has zero in and out tangents, so each
                // curve flattens at every key and eases between keys. For example, halfway from
                // (0,0) to (0.5,1), at time 0.25, this curve evaluates to 0.5, since 3·0.5² −
                // 2·0.5³ = 0.5.
                return new AnimationCurve(
                    new Keyframe(0f, 0f, 0f, 0f),
                    new Keyframe(0.5f, 1f, 0f, 0f),
                    new Keyframe(1f, 0f, 0f, 0)
                );
            }

            /// <summary>
            /// Creates a curve for realistic blinking (quick, natural)
            /// </summary>
            public static AnimationCurve CreateBlinkingCurve()
            {
                // Rises to 1 at 0.1 and is back to 0 by 0.2, then stays flat at 0 until 1, so only
                // the first fifth of each normalised cycle moves. At 0.05 it evaluates to 0.5.
                return new AnimationCurve(
                    new Keyframe(0f, 0f, 0f, 0f),
                    new Keyframe(0.1f, 1f, 0f, 0f),
                    new Keyframe(0.2f, 0f, 0f, 0f),
                    new Keyframe(1, 0f, 0f, 0)
                );
            }

            /// <summary>
            /// Creates a curve for micro-expressions (subtle, quick changes)
            /// </summary>
            public static AnimationCurve CreateMicroExpressionCurve()
            {
                // Rises over the first 0.3, holds at 1 until 0.7, then falls back to 0 by 1.
                return new AnimationCurve(
                    new Keyframe(0, 0f, 0f, 0f),
                    new Keyframe(0.3f, 1f, 0f, 0f),
                    new Keyframe(0.7f, 1f, 0f, 0f),
                    new Keyframe(1f, 0f, 0f, 0f)
                );
            }

            /// <summary>
            /// Creates a curve for nervous twitching (sharp peaks, quick release)
            /// </summary>
            public static AnimationCurve CreateNervousTwitchCurve()
            {
                // Two spikes: a full one peaking at 0.1 and a smaller 0.8 one at 0.2, each back at
                // 0 within 0.05. From 0.25 to 1 the curve rests at 0.
                return new AnimationCurve(
                    new Keyframe(0f, 0f, 0f, 0f),
                    new Keyframe(0.1f, 1f, 0, 0f),
                    new Keyframe(0.15f, 0f, 0f, 0),
                    new Keyframe(0.2f, 0.8f, 0f, 0f),
                    new Keyframe(0.25f, 0f, 0f, 0),
                    new Keyframe(1f, 0, 0f, 0f)
                );
            }

            /// <summary>
            /// Creates a curve for subtle head movements
            /// </summary>
            public static AnimationCurve CreateHeadMovementCurve()
            {
                // The other curves stay between 0 and 1, but this one traces a full swing: up to 1
                // at 0.25, through 0 at 0.5, down to -1 at 0.75 and back to 0 at 1. The zero
                // tangents keep it from overshooting past ±1 between keys.
                return new AnimationCurve(
                    new Keyframe(0, 0, 0, 0),
                    new Keyframe(0.25f, 1f, 0, 0),
                    new Keyframe(0.5f, 0f, 0, 0),
                    new Keyframe(0.75f, -1f, 0, 0),
                    new Keyframe(1f, 0f, 0, 0)
                );
            }

            #endregion
        }

        #region Common BlendShape Names

        /// <summary>
        /// Common blend shape naming conventions used in facial animation
        /// </summary>
        public static class CommonBlendShapeNames
        {
            // Eye related
            public static readonly string[] EyeBlendshapes = {
                "eye_blink_left", "eye_blink_right",
                "eye_squint_left", "eye_squint_right",
                "eye_wide_left", "eye_wide_right",
                "eye_look_up_left", "eye_look_up_right",
                "eye_look_down_left", "eye_look_down_right",
                "eye_look_in_left", "eye_look_in_right",
                "eye_look_out_left", "eye_look_out_right"
            };

            // Mouth related
            public static readonly string[] MouthBlendshapes = {
                "mouth_smile", "mouth_frown",
                "mouth_open", "mouth_pucker",
                "mouth_left", "mouth_right",
                "mouth_upper_up", "mouth_lower_down",
                "mouth_upper_overturn", "mouth_lower_overturn",
                "mouth_press_left", "mouth_press_right"
            };

            // Cheek related
            public static readonly string[] CheekBlendshapes = {
                "cheek_puff", "cheek_squint_left", "cheek_squint_right",
                "cheek_suck", "cheek_blow"
            };

            // Breathing related
            public static readonly string[] BreathingBlendshapes = {
                "chest_expand", "shoulder_rise", "belly_expand",
                "breathing_chest", "breathing_belly"
            };

            // Head/neck related
            public static readonly string[] HeadBlendshapes = {
                "head_turn_left", "head_turn_right",
                "head_tilt_left", "head_tilt_right",
                "head_nod_up", "head_nod_down"
            };
        }

        #endregion

        #region Utility Methods

        /// <summary>
        /// Utility methods for working with BlendShape animations
        /// </summary>
        public static class Utilities
        {
            /// <summary>
            /// Creates a BlendShapeAnimationEntry from a preset ScriptableObject
            /// </summary>
            public static BlendShapeAnimator.BlendShapeAnimationEntry LoadPreset(string blendShapeName, BlendShapeAnimationPreset preset)
            {
                // A null preset yields null rather than an entry, and AddEntriesFromPreset relies
                // on that to skip adding. The preset's animationCurve must be non-null, since its
                // keys are read below.
                if (preset == null) return null;

                // Copies every tuning field from the asset, but label and the multi-name fields
                // are not set here, so they keep the entry type's defaults. Building a new
                // AnimationCurve from the keys gives the entry its own curve object, so later
                // edits to the entry's curve leave the preset asset alone.
                return new BlendShapeAnimator.BlendShapeAnimationEntry
                {
                    blendShapeName = blendShapeName,
                    baseInterval = preset.baseInterval,
                    intervalRandomness = preset.intervalRandomness,
                    maxWeight = preset.maxWeight,
                    minWeight = preset.minWeight,
                    power = preset.power,
                    smoothTime = preset.smoothTime,
                    animationCurve = new AnimationCurve(preset.animationCurve.keys),
                    isActive = preset.isActiveByDefault,
                    phaseOffset = preset.phaseOffset,
                    useNoiseAnimation = preset.useNoiseAnimation,
                    noiseScale = preset.noiseScale
                };
            }

            /// <summary>
            /// Creates a BlendShapeAnimationEntry from a preset with multiple blendshape names
            /// </summary>
            public static BlendShapeAnimator.BlendShapeAnimationEntry LoadPreset(string[] blendShapeNames, BlendShapeAnimationPreset preset)
            {
                if (preset == null) return null;
                // Building an entry for several names is left entirely to the preset asset's
                // CreateEntry, so none of the field copying of the other overload happens here.
                return preset.CreateEntry(blendShapeNames);
            }

            /// <summary>
            /// Applies a preset to an existing BlendShapeAnimationEntry
            /// </summary>
            public static void ApplyPresetToEntry(BlendShapeAnimator.BlendShapeAnimationEntry entry, BlendShapeAnimationPreset preset)
            {
                // A null preset leaves the entry unchanged. The entry itself is dereferenced
                // without a check, so it must not be null.
                if (preset == null) return;

                // Overwrites the same fields that LoadPreset copies, but leaves blendShapeName and
                // label as they were, so an entry can be re-tuned without being retargeted.
                entry.baseInterval = preset.baseInterval;
                entry.intervalRandomness = preset.intervalRandomness;
                entry.maxWeight = preset.maxWeight;
                entry.minWeight = preset.minWeight;
                entry.power = preset.power;
                entry.smoothTime = preset.smoothTime;
                // A fresh curve from the preset's keys, as in LoadPreset, so the entry and the
                // asset do not share one curve object.
                entry.animationCurve = new AnimationCurve(preset.animationCurve.keys);
                // isActive is reset to the preset's default, so an entry that had been switched
                // off can become active again.
                entry.isActive = preset.isActiveByDefault;
                entry.phaseOffset = preset.phaseOffset;
                entry.useNoiseAnimation = preset.useNoiseAnimation;
                entry.noiseScale = preset.noiseScale;
            }

            /// <summary>
            /// Creates multiple animation entries from a preset for a range of blendshapes
            /// </summary>
            public static void AddEntriesFromPreset(BlendShapeAnimator animator, string[] blendShapeNames, BlendShapeAnimationPreset preset)
            {
                // blendShapeNames must not be null. Each name gets its own single-name entry,
                // appended after any entries the animator already has, with no check for
                // duplicates.
                foreach (string blendShapeName in blendShapeNames)
                {
                    var entry = LoadPreset(blendShapeName, preset);
                    // Only a null preset makes LoadPreset return null, so with a null preset
                    // nothing is added.
                    if (entry != null)
                    {
                        animator.animationEntries.Add(entry);
                    }
                }
                // Runs even when nothing was added, for example with a null preset or an empty
                // name array.
                animator.InitializeAnimator();
            }

            /// <summary>
            /// Creates a synchronized blinking group from preset
            /// </summary>
            public static BlendShapeAnimator.BlendShapeAnimationEntry CreateSynchronizedBlinking(BlendShapeAnimator animator)
            {
                // Only these two exact names are candidates, and string == compares them ordinally
                // and case-sensitively.
                var eyeBlendshapes = new string[] { "eye_blink_left", "eye_blink_right" };
                // Queried once and reused for both checks, whereas the Apply methods query again
                // for every candidate.
                var availableBlendshapes = animator.GetAvailableBlendShapeNames();
                var validEyeBlendshapes = new List<string>();

                foreach (var blendshape in eyeBlendshapes)
                {
                    // The result keeps the order of the candidate array (left before right), not
                    // the order of the available names.
                    if (System.Array.Exists(availableBlendshapes, name => name == blendshape))
                    {
                        validEyeBlendshapes.Add(blendshape);
                    }
                }

                // If neither name is available, no entry is made and null is returned. If only one
                // exists, for example just eye_blink_left, the entry covers that name alone and
                // gets an indices array of length 1.
                if (validEyeBlendshapes.Count == 0) return null;

                // Uses blendShapeNames and blendShapeIndices instead of the single blendShapeName,
                // so one entry with one set of timing values covers every name found. The values
                // match CreateBlinkingPreset, and noiseScale is set explicitly to 1.
                var entry = new BlendShapeAnimator.BlendShapeAnimationEntry
                {
                    label = "Synchronized Blinking",
                    blendShapeNames = validEyeBlendshapes.ToArray(),
                    blendShapeIndices = new int[validEyeBlendshapes.Count],
                    baseInterval = 4.0f,
                    intervalRandomness = 1.0f,
                    maxWeight = 100,
                    minWeight = 0,
                    power = 1.0f,
                    smoothTime = 0.05f,
                    animationCurve = Curves.CreateBlinkingCurve(),
                    isActive = true,
                    phaseOffset = 0f,
                    useNoiseAnimation = false,
                    noiseScale = 1f
                };

                // Initialize indices array with -1
                for (int i = 0; i < entry.blendShapeIndices.Length; i++)
                {
                    // -1 is used instead of the array's default 0, which would be a valid index of
                    // the first blend shape. The indices are not resolved here.
                    entry.blendShapeIndices[i] = -1;
                }

                // The entry is returned, not added to animator.animationEntries, and
                // InitializeAnimator is not called; both are left to the caller.
                return entry;
            }

            /// <summary>
            /// Creates a synchronized cheek expression group
            /// </summary>
            public static BlendShapeAnimator.BlendShapeAnimationEntry CreateSynchronizedCheekSquinting(BlendShapeAnimator animator)
            {
                // Same filtering and construction as CreateSynchronizedBlinking, applied to the
                // two cheek squint names, with the micro-expression timing, weight and curve
                // values.
                var cheekBlendshapes = new string[] { "cheek_squint_left", "cheek_squint_right" };
                var availableBlendshapes = animator.GetAvailableBlendShapeNames();
                var validCheekBlendshapes = new List<string>();

                foreach (var blendshape in cheekBlendshapes)
                {
                    if (System.Array.Exists(availableBlendshapes, name => name == blendshape))
                    {
                        validCheekBlendshapes.Add(blendshape);
                    }
                }

                // Null when neither cheek name is available.
                if (validCheekBlendshapes.Count == 0) return null;

                var entry = new BlendShapeAnimator.BlendShapeAnimationEntry
                {
                    label = "Synchronized Cheek Squinting",
                    blendShapeNames = validCheekBlendshapes.ToArray(),
                    blendShapeIndices = new int[validCheekBlendshapes.Count],
                    baseInterval = 8.0f,
                    intervalRandomness = 2.0f,
                    maxWeight = 25,
                    minWeight = 0,
                    power = 0.6f,
                    smoothTime = 0.3f,
                    animationCurve = Curves.CreateMicroExpressionCurve(),
                    isActive = true,
                    phaseOffset = 0f,
                    useNoiseAnimation = false,
                    noiseScale = 1f
                };

                // Initialize indices array with -1
                for (int i = 0; i < entry.blendShapeIndices.Length; i++)
                {
                    // -1 rather than 0, as in the blinking group.
                    entry.blendShapeIndices[i] = -1;
                }

                // Returned without being added to the animator.
                return entry;
            }

            /// <summary>
            /// Creates a synchronized mouth movement group
            /// </summary>
            public static BlendShapeAnimator.BlendShapeAnimationEntry CreateSynchronizedMouthMovement(BlendShapeAnimator animator)
            {
                // Same pattern for smile and frown. The values match those of the cheek group and
                // of CreateMicroExpressionPreset.
                var mouthBlendshapes = new string[] { "mouth_smile", "mouth_frown" };
                var availableBlendshapes = animator.GetAvailableBlendShapeNames();
                var validMouthBlendshapes = new List<string>();

                foreach (var blendshape in mouthBlendshapes)
                {
                    if (System.Array.Exists(availableBlendshapes, name => name == blendshape))
                    {
                        validMouthBlendshapes.Add(blendshape);
                    }
                }

                // Null when neither mouth name is available.
                if (validMouthBlendshapes.Count == 0) return null;

                var entry = new BlendShapeAnimator.BlendShapeAnimationEntry
                {
                    label = "Synchronized Mouth Movement",
                    blendShapeNames = validMouthBlendshapes.ToArray(),
                    blendShapeIndices = new int[validMouthBlendshapes.Count],
                    baseInterval = 8.0f,
                    intervalRandomness = 2.0f,
                    maxWeight = 25,
                    minWeight = 0,
                    power = 0.6f,
                    smoothTime = 0.3f,
                    animationCurve = Curves.CreateMicroExpressionCurve(),
                    isActive = true,
                    phaseOffset = 0f,
                    useNoiseAnimation = false,
                    noiseScale = 1f
                };

                // Initialize indices array with -1
                for (int i = 0; i < entry.blendShapeIndices.Length; i++)
                {
                    // -1 rather than 0, as in the other groups.
                    entry.blendShapeIndices[i] = -1;
                }

                // Returned without being added to the animator.
                return entry;
            }

            /// <summary>
            /// Applies a complete breathing preset to an animator
            /// </summary>
            public static void ApplyBreathingPreset(BlendShapeAnimator animator)
            {
                // Adds one breathing entry for each BreathingBlendshapes name the animator
                // reports. InitializeAnimator is not called here, and a second call appends a
                // second set of entries.
                foreach (var blendshape in CommonBlendShapeNames.BreathingBlendshapes)
                {
                    // GetAvailableBlendShapeNames is called again for every candidate.
                    // Enumerable.Contains uses default string equality, so matches are exact and
                    // case-sensitive.
                    if (System.Linq.Enumerable.Contains(animator.GetAvailableBlendShapeNames(), blendshape))
                    {
                        // Every breathing entry carries the fixed label "Breathing", so several
                        // entries added here share one label.
                        var entry = Presets.CreateBreathingPreset(blendshape);
                        animator.animationEntries.Add(entry);
                    }
                }
            }

            /// <summary>
            /// Applies a complete blinking preset to an animator
            /// </summary>
            public static void ApplyBlinkingPreset(BlendShapeAnimator animator)
            {
                // Every eye name that is available gets the blinking preset, not only the two
                // blink shapes. Squint, wide and look shapes each get a separate blinking entry,
                // unlike the single grouped entry from CreateSynchronizedBlinking.
                foreach (var blendshape in CommonBlendShapeNames.EyeBlendshapes)
                {
                    if (System.Linq.Enumerable.Contains(animator.GetAvailableBlendShapeNames(), blendshape))
                    {
                        var entry = Presets.CreateBlinkingPreset(blendshape);
                        animator.animationEntries.Add(entry);
                    }
                }
            }

            /// <summary>
            /// Applies a natural micro-expression preset
            /// </summary>
            public static void ApplyMicroExpressionsPreset(BlendShapeAnimator animator)
            {
                // A fixed list that mixes names from MouthBlendshapes and CheekBlendshapes with
                // two nose names that appear in none of the CommonBlendShapeNames arrays.
                var microExpressions = new string[] {
                    "mouth_smile", "mouth_frown", "cheek_squint_left", "cheek_squint_right",
                    "nose_sneer_left", "nose_sneer_right"
                };

                foreach (var blendshape in microExpressions)
                {
                    if (System.Linq.Enumerable.Contains(animator.GetAvailableBlendShapeNames(), blendshape))
                    {
                        // Each match gets its own entry labelled "Micro Expression", not a grouped
                        // one.
                        var entry = Presets.CreateMicroExpressionPreset(blendshape);
                        animator.animationEntries.Add(entry);
                    }
                }
            }

            /// <summary>
            /// Creates and adds natural noise-based animations for all available blendshapes
            /// </summary>
            public static void ApplyNaturalNoisePreset(BlendShapeAnimator animator)
            {
                // No filtering: every name the animator reports gets a noise entry with a weight
                // ceiling of 100, appended to the existing entries. An empty name list adds
                // nothing.
                var availableBlendshapes = animator.GetAvailableBlendShapeNames();

                foreach (var blendshape in availableBlendshapes)
                {
                    // The label of each entry includes its name, so this can add many entries that
                    // are still distinguishable.
                    var entry = Presets.CreateNaturalNoisePreset(blendshape);
                    animator.animationEntries.Add(entry);
                }
            }

            /// <summary>
            /// Sets up a complete natural animation setup for a character
            /// </summary>
            public static void SetupCompleteCharacterAnimation(BlendShapeAnimator animator)
            {
                // Clear existing entries
                animator.animationEntries.Clear();

                // Add breathing
                ApplyBreathingPreset(animator);

                // Add blinking
                ApplyBlinkingPreset(animator);

                // Add micro-expressions
                ApplyMicroExpressionsPreset(animator);

                // Add head movements
                foreach (var blendshape in CommonBlendShapeNames.HeadBlendshapes)
                {
                    // Head movement is added inline instead of through an Apply method. The four
                    // name groups used in this setup do not overlap, so each available blend shape
                    // ends up with at most one entry, in the order breathing, blinking, micro
                    // expressions, then head movement.
                    if (System.Linq.Enumerable.Contains(animator.GetAvailableBlendShapeNames(), blendshape))
                    {
                        var entry = Presets.CreateHeadMovementPreset(blendshape);
                        animator.animationEntries.Add(entry);
                    }
                }

                // Called once, after all four groups are added, since none of the Apply methods
                // above call it.
                animator.InitializeAnimator();
            }

            /// <summary>
            /// Setup nervous/anxious character animation
            /// </summary>
            public static void SetupNervousCharacterAnimation(BlendShapeAnimator animator)
            {
                // Existing entries are discarded first, so this replaces the animator's setup
                // rather than extending it.
                animator.animationEntries.Clear();

                // Add nervous twitches to eyes and mouth
                var nervousBlendshapes = new string[] {
                    "eye_blink_left", "eye_blink_right", "mouth_smile", "mouth_frown",
                    "head_turn_left", "head_turn_right"
                };

                // Eye, mouth and head turn shapes all get the same twitch preset, each as its own
                // entry.
                foreach (var blendshape in nervousBlendshapes)
                {
                    if (System.Linq.Enumerable.Contains(animator.GetAvailableBlendShapeNames(), blendshape))
                    {
                        var entry = Presets.CreateNervousTwitchPreset(blendshape);
                        animator.animationEntries.Add(entry);
                    }
                }

                // Called after the list is rebuilt, as in SetupCompleteCharacterAnimation.
                animator.InitializeAnimator();
            }
        }

        #endregion
    }
}
