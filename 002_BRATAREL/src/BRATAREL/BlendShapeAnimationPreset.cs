/*
 * Holds a reusable set of blendshape animation settings as an asset. ApplyToEntry writes them into
 * an existing BlendShapeAnimator entry. The two CreateEntry overloads build new entries for one or
 * several blendshape names. CopyFromEntry reads an entry's animation settings back into the
 * preset. Each direction builds a new AnimationCurve from the keys, so a preset and an entry never
 * hold the same curve object.
 */
using UnityEngine;

namespace BRATAREL
{
	/// <summary>
	/// ScriptableObject for storing BlendShape animation presets that can be applied to BlendShapeAnimator entries
	/// </summary>
	[CreateAssetMenu(fileName = "New BlendShape Animation Preset", menuName = "BrabeMex/BlendShape Animation Preset")]
	public class BlendShapeAnimationPreset : ScriptableObject
	{
		[Header("Preset Information")]
		[Tooltip("Name of this preset for easy identification")]
		public string presetName = "New Preset";

		[Tooltip("Description of what this preset does")]
		[TextArea(2, 4)]
		public string description = "A blendshape animation preset";

		[Header("Animation Parameters")]
		[Tooltip("Base interval between animation cycles (in seconds)")]
		[Range(0.1f, 10.0f)]
		public float baseInterval = 2.0f;

		/// <summary>
		/// Range and Tooltip attributes limit only the Inspector; CopyFromEntry assigns values
		/// without clamping.
		/// </summary>
		[Tooltip("Random variation added to the base interval (±range)")]
		[Range(0f, 5.0f)]
		public float intervalRandomness = 0.5f;

		[Tooltip("Maximum weight value the blendshape can reach (0-100)")]
		[Range(0f, 100f)]
		public float maxWeight = 30f;

		/// <summary>
		/// Nothing in this class orders minWeight against maxWeight; both are copied as set.
		/// </summary>
		[Tooltip("Minimum weight value the blendshape can reach (0-100)")]
		[Range(0f, 100f)]
		public float minWeight = 0f;

		[Tooltip("Power/strength multiplier for the animation")]
		[Range(0.1f, 3.0f)]
		public float power = 1.0f;

		[Header("Smoothing")]
		[Tooltip("Smoothing time for transitions (lower = faster)")]
		[Range(0.01f, 1f)]
		public float smoothTime = 0.2f;

		[Tooltip("Curve type for the animation")]
		public AnimationCurve animationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

		[Header("Advanced")]
		[Tooltip("Whether this animation is active by default")]
		public bool isActiveByDefault = true;

		[Tooltip("Phase offset for this animation (0-1)")]
		[Range(0f, 1f)]
		public float phaseOffset = 0f;

		[Tooltip("Whether to use noise-based animation instead of curve")]
		public bool useNoiseAnimation = false;

		[Tooltip("Noise scale for noise-based animation")]
		[Range(0.1f, 10f)]
		public float noiseScale = 1f;

		/// <summary>
		/// Convert preset to a BlendShapeAnimationEntry
		/// </summary>
		public void ApplyToEntry(BlendShapeAnimator.BlendShapeAnimationEntry entry, string blendShapeName = null)
		{
			// A null or empty name leaves the entry's current blendshape name in place.
			if (!string.IsNullOrEmpty(blendShapeName))
			{
				entry.blendShapeName = blendShapeName;
			}

			// An existing label is kept, so reapplying a preset does not rename a labelled entry.
			if (string.IsNullOrEmpty(entry.label))
			{
				entry.label = presetName;
			}

			entry.baseInterval = baseInterval;
			entry.intervalRandomness = intervalRandomness;
			entry.maxWeight = maxWeight;
			entry.minWeight = minWeight;
			entry.power = power;
			entry.smoothTime = smoothTime;
			// Deep-copy curve to avoid asset sharing issues when editing at runtime
			entry.animationCurve = new AnimationCurve(animationCurve.keys);
			entry.isActive = isActiveByDefault;
			entry.phaseOffset = phaseOffset;
			entry.useNoiseAnimation = useNoiseAnimation;
			entry.noiseScale = noiseScale;
		}

		/// <summary>
		/// Create a new BlendShapeAnimationEntry from this preset
		/// </summary>
		public BlendShapeAnimator.BlendShapeAnimationEntry CreateEntry(string blendShapeName)
		{
			// Goes through ApplyToEntry, so the label becomes presetName only if a new entry
			// starts with an empty label.
			var entry = new BlendShapeAnimator.BlendShapeAnimationEntry();
			ApplyToEntry(entry, blendShapeName);
			return entry;
		}
        
		/// <summary>
		/// Create a new BlendShapeAnimationEntry from this preset
		/// </summary>
		public BlendShapeAnimator.BlendShapeAnimationEntry CreateEntry(string[] blendShapeNames)
		{
			var entry = new BlendShapeAnimator.BlendShapeAnimationEntry();

			// Unlike ApplyToEntry, this overload always sets the label and leaves blendShapeName
			// untouched.
			entry.label = presetName;
			// blendShapeNames must not be null, because its Length is read. An empty array yields
			// empty name and index arrays.
			entry.blendShapeNames = new string[blendShapeNames.Length];
			entry.blendShapeIndices = new int[blendShapeNames.Length];
			for (int i = 0; i < blendShapeNames.Length; i++)
			{
				entry.blendShapeNames[i] = blendShapeNames[i];
				// Every index starts at -1, for each name given.
				entry.blendShapeIndices[i] = -1;
			}
			entry.baseInterval = baseInterval;
			entry.intervalRandomness = intervalRandomness;
			entry.maxWeight = maxWeight;
			entry.minWeight = minWeight;
			entry.power = power;
			entry.smoothTime = smoothTime;
			entry.animationCurve = new AnimationCurve(animationCurve.keys);
			entry.isActive = isActiveByDefault;
			entry.phaseOffset = phaseOffset;
			entry.useNoiseAnimation = useNoiseAnimation;
			entry.noiseScale = noiseScale;

			return entry;
		}

		/// <summary>
		/// Copy parameters from an existing BlendShapeAnimationEntry to this preset
		/// </summary>
		public void CopyFromEntry(BlendShapeAnimator.BlendShapeAnimationEntry entry)
		{
			// Only animation settings are copied; the entry's label, names and indices, and this
			// preset's name and description, stay as they are.
			baseInterval = entry.baseInterval;
			intervalRandomness = entry.intervalRandomness;
			maxWeight = entry.maxWeight;
			minWeight = entry.minWeight;
			power = entry.power;
			smoothTime = entry.smoothTime;
			// entry.animationCurve must be non-null, because its keys are read to build the copy.
			animationCurve = new AnimationCurve(entry.animationCurve.keys);
			isActiveByDefault = entry.isActive;
			phaseOffset = entry.phaseOffset;
			useNoiseAnimation = entry.useNoiseAnimation;
			noiseScale = entry.noiseScale;
		}
	}
}
