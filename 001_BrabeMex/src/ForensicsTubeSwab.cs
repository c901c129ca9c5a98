/*
 * Swab tip whose color reaction is driven by other code, which sets swabTipMaterial,
 * desiredEndColor and isLerpingColor and may call SetSwabTipColor for the starting color. Update
 * then blends from that color to the target. When the blend finishes, it plays the completion
 * sound and swaps the started particles for the end particles.
 */
using UnityEngine;

public class ForensicsTubeSwab : MonoBehaviour
{
	public MeshRenderer swabTipMeshRenderer;

	public ForensicFluidType fluidType { get; set; }

	public Material swabTipMaterial { get; set; }

	public Material swabTipMaterialToCopy;

	public bool isLerpingColor { get; set; }

	public Color desiredEndColor { get; set; }

	[SerializeField]
	private ParticleSystem reactionStartedParticles;

	[SerializeField]
	private ParticleSystem reactionEndParticles;

	[SerializeField]
	private AudioSource audioSource;

	[SerializeField]
	private AudioClip onReactionCompleteFeedbackSound;

	public AudioClip onReactionStartedFeedbackSound;

	[SerializeField]
	private float colorLerpRate;

	private Color currentColor;

	private float lerpAlpha;

	private void Start()
	{
		fluidType = ForensicFluidType.None;
	}

	private void Update()
	{
		if (isLerpingColor)
		{
			// Color.Lerp clamps its factor to 1, so the last step before completion shows the
			// exact target color.
			if (lerpAlpha <= 1f)
			{
				lerpAlpha += colorLerpRate;
				swabTipMaterial.color = Color.Lerp(currentColor, desiredEndColor, lerpAlpha);
				return;
			}
			audioSource.PlayOneShot(onReactionCompleteFeedbackSound);
			reactionStartedParticles.Stop();
			reactionEndParticles.Play();
			isLerpingColor = false;
		}
	}

	public void SetSwabTipColor(Color color)
	{
		swabTipMaterial.color = color;
		currentColor = color;
	}

	public void PlayReactionStartedEffects()
	{
		audioSource.PlayOneShot(onReactionStartedFeedbackSound);
		reactionStartedParticles.Play();
	}
}
