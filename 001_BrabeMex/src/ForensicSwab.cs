/*
 * Tints a swab tip from white toward the color of fluid evidence it touches, one step per frame
 * while contact lasts. The trigger callbacks only start and stop the blend, and Update advances
 * it. Once the blend passes full strength, the swab is marked complete, plays its cue a second
 * time and ignores any later fluid.
 */
using UnityEngine;
using BrabeMex.Misc;

[RequireComponent(typeof(AudioSource))]
public class ForensicSwab : MonoBehaviour
{
	[SerializeField]
	private MeshRenderer swabTipMeshRenderer;

	[SerializeField]
	private float colorLerpRate;

	private Material swabTipMaterial;

	private Color desiredEndColor;

	private int percentage;

	private Vector3 fillMeterRectEndScale;

	private Vector3 fillMeterRectScaleFactor;

	private Vector2 percentageTextMoveFactor;

	private AudioSource audioSource;

	private bool isCompleteSwabbing;

	private bool isLerpingColor;

	private float lerpAlpha;

	private bool hasPlayedInitialAudioCue;

	public ForensicFluidType fluidType { get; private set; }

	public Color currentColor
	{
		get
		{
			return swabTipMaterial.color;
		}
		private set
		{
			swabTipMaterial.color = value;
		}
	}

	private void Start()
	{
		// Reading .material gives this renderer its own material instance, so tinting it leaves
		// other objects that share the asset unchanged.
		swabTipMaterial = swabTipMeshRenderer.material;
		fillMeterRectScaleFactor = new Vector3(colorLerpRate, 0f, 0f);
		percentageTextMoveFactor = new Vector2(lerpAlpha * 100f, 0f);
		audioSource = GetComponent<AudioSource>();
	}

	private void OnTriggerEnter(Collider other)
	{
		if (!isCompleteSwabbing && other.gameObject.IsTaggedAs("FluidEvidence"))
		{
			ForensicFluidEvidence component = other.GetComponent<ForensicFluidEvidence>();
			fluidType = component.fluidType;
			desiredEndColor = component.fluidColor;
			if (!hasPlayedInitialAudioCue)
			{
				audioSource.Play();
				hasPlayedInitialAudioCue = true;
			}
			isLerpingColor = true;
		}
	}

	private void OnTriggerExit(Collider other)
	{
		isLerpingColor = false;
	}

	private void Update()
	{
		if (isLerpingColor)
		{
			// lerpAlpha is kept across trigger exits, so a swab pulled away and touched again
			// resumes where it stopped; with colorLerpRate 0.02 it passes 1 after about 50 frames
			// of contact.
			if (lerpAlpha <= 1f)
			{
				lerpAlpha += colorLerpRate;
				swabTipMaterial.color = Color.Lerp(Color.white, desiredEndColor, lerpAlpha);
				return;
			}
			audioSource.Play();
			isCompleteSwabbing = true;
			isLerpingColor = false;
		}
	}
}
