/*
 * Drives four layered audio sources from the universe scale, which DarkMatterActivity supplies
 * each frame. Each layer's volume, pitch and low-pass cutoff come from animation curves keyed on
 * that scale. The default curves stagger the layers, so ambient peaks near 0.2, dissonance near
 * 0.55, exhaustion near 0.8 and the void wind near 0.95. The void layer only has its volume set.
 */
using UnityEngine;

public class UniverseAudioManager : MonoBehaviour
{
	[Header("Dependencies")]
	[SerializeField] private DarkMatterActivity darkMatterActivity;

	[Header("Audio Sources")]
	[SerializeField] private AudioSource ambientBase;
	[SerializeField] private AudioSource dissonanceLayer;
	[SerializeField] private AudioSource exhaustionLayer;
	[SerializeField] private AudioSource voidWind;

	[Header("Low Pass Filters")]
	[SerializeField] private AudioLowPassFilter ambientLowPass;
	[SerializeField] private AudioLowPassFilter dissonanceLowPass;
	[SerializeField] private AudioLowPassFilter exhaustionLowPass;

	/// <summary>
	/// Outside its keyed range a curve holds its end value, so at scale 0.8 the ambient volume
	/// stays at 0.2 rather than going silent.
	/// </summary>
	[Header("Ambient Curves")]
	[SerializeField] private AnimationCurve ambientVolume = new AnimationCurve(
		new Keyframe(0.0f, 0.2f),
		new Keyframe(0.2f, 0.5f),
		new Keyframe(0.4f, 0.2f)
	);
	/// <summary>
	/// Pitch eases from 1.0 at scale 0 to 0.94 at 0.6 and holds 0.94 beyond that.
	/// </summary>
	[SerializeField] private AnimationCurve ambientPitch = AnimationCurve.EaseInOut(0, 1.0f, 0.6f, 0.94f);
	/// <summary>
	/// Cutoff sweeps from 22000 Hz at scale 0 down to 100 Hz at scale 1, muffling the ambient bed
	/// as the scale grows.
	/// </summary>
	[SerializeField] private AnimationCurve ambientCutoff = AnimationCurve.EaseInOut(0, 22000f, 1f, 100f);

	/// <summary>
	/// Below 0.4 this layer evaluates to volume 0, so it keeps playing but cannot be heard, rather
	/// than being stopped.
	/// </summary>
	[Header("Dissonance Curves")]
	[SerializeField] private AnimationCurve dissonanceVolume = new AnimationCurve(
		new Keyframe(0.4f, 0.0f),
		new Keyframe(0.55f, 0.5f),
		new Keyframe(0.7f, 0.2f)
	);
	[SerializeField] private AnimationCurve dissonancePitch = AnimationCurve.Linear(0.4f, 1f, 1f, 0.96f);
	[SerializeField] private AnimationCurve dissonanceCutoff = AnimationCurve.EaseInOut(0.4f, 18000f, 1f, 200f);

	[Header("Exhaustion Curves")]
	[SerializeField] private AnimationCurve exhaustionVolume = new AnimationCurve(
		new Keyframe(0.7f, 0.0f),
		new Keyframe(0.8f, 0.5f),
		new Keyframe(0.9f, 0.2f)
	);
	[SerializeField] private AnimationCurve exhaustionPitch = AnimationCurve.Linear(0.7f, 1f, 0.9f, 0.96f);
	[SerializeField] private AnimationCurve exhaustionCutoff = AnimationCurve.EaseInOut(0.7f, 18000f, 1f, 200f);

	[Header("Void Wind Curves")]
	[SerializeField] private AnimationCurve voidVolume = new AnimationCurve(
		new Keyframe(0.9f, 0.0f),
		new Keyframe(0.95f, 0.5f),
		new Keyframe(1.0f, 0.2f)
	);
	[SerializeField] private AnimationCurve voidPitch = AnimationCurve.Linear(0.9f, 1f, 1f, 1f);
	[SerializeField] private AnimationCurve voidCutoff = AnimationCurve.EaseInOut(0.9f, 20000f, 1f, 22000f);

	[Header("Expansion Remapping")]
	[SerializeField] private AnimationCurve expansionCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

	void Update()
	{
		// Without a scale source, every layer keeps its last settings.
		if (darkMatterActivity == null) return;

		float expansion = darkMatterActivity.GetUniverseScale();
		float remappedExpansion = expansionCurve.Evaluate(expansion);

		// Set all layers
		SetAudioLayer(ambientBase, ambientLowPass, ambientVolume.Evaluate(expansion), ambientPitch.Evaluate(expansion), ambientCutoff.Evaluate(expansion));
		SetAudioLayer(dissonanceLayer, dissonanceLowPass, dissonanceVolume.Evaluate(expansion), dissonancePitch.Evaluate(expansion), dissonanceCutoff.Evaluate(expansion));
		SetAudioLayer(exhaustionLayer, exhaustionLowPass, exhaustionVolume.Evaluate(expansion), exhaustionPitch.Evaluate(expansion), exhaustionCutoff.Evaluate(expansion));
		SetVoidLayer(voidWind, voidVolume.Evaluate(expansion));
	}

	/// <summary>
	/// Starts a stopped source on first use, so each assigned layer is playing from the first
	/// frame, even at volume 0.
	/// </summary>
	private void SetAudioLayer(AudioSource source, AudioLowPassFilter filter, float volume, float pitch, float cutoff)
	{
		if (source == null) return;

		source.volume = volume;
		source.pitch = pitch;

		if (!source.isPlaying) source.Play();
		// A missing filter leaves only volume and pitch applied.
		if (filter != null) filter.cutoffFrequency = cutoff;
	}

	/// <summary>
	/// Does not call Play and leaves pitch and filtering as they are.
	/// </summary>
	private void SetVoidLayer(AudioSource source, float volume)
	{
		source.volume = volume;
	}
}
