/*
 * Lab paper variant that sets itself up fully in its own Start. It collects every child
 * fingerprint surface, including inactive ones, subscribes each to spray events and gives the
 * paper its own material. It then hides the progress and timer UI, hooks the grab and clothespin
 * events and marks all fingerprints as placed. Two inspector buttons trigger fuming and a
 * ninhydrin spray for testing.
 */
using Autohand;
using NaughtyAttributes;
using UnityEngine;

public class BelveTraHousePaper : FingerprintAnalysisPaper
{
	[Button ("StartFume")]
	private void TestFume ()
	{
		StartFingerprintVisibilityLerp ();
	}

	[Button ("Add Spray")]
	private void TestSpray ()
	{
		OnFingerprintSprayed (SpritzerLiquidType.Ninhydrin);
	}

	protected override void Start ()
	{
		sprayableFingerprintsOnPaper = GetComponentsInChildren<SprayableFingerprintSurface> (true);

		// A new material instance, so colour changes affect only this paper and not others sharing
		// the asset.
		paperMeshRenderer.material = new Material (paperMeshRenderer.material);

		sprayableSurfaces = new SprayableSurface[sprayableFingerprintsOnPaper.Length];

		for (int i = 0; i < sprayableFingerprintsOnPaper.Length; i++) {
			sprayableSurfaces[i] = sprayableFingerprintsOnPaper[i].GetComponent<SprayableSurface> ();
			sprayableSurfaces[i].OnSpray += base.OnFingerprintSprayed;
		}

		endColorSegment = paperMeshRenderer.material.color;
		// The progress bar starts at zero width on x while keeping its y and z scale.
		sprayProgressBackgroundVector = new Vector3 (0f, sprayProgressBackgroundTransform.localScale.y, sprayProgressBackgroundTransform.localScale.z);
		sprayProgressBackgroundTransform.localScale = sprayProgressBackgroundVector;

		timeUI.gameObject.SetActive (false);

		sprayProgressParentObject.SetActive (false);

		grabComponent = GetComponent<Grabbable> ();
		grabComponent.OnGrabEvent += OnGrabPaper;

		clothespinsTrigger.OnTriggerEnterEvent += OnClothespinEnter;

		foreach (SprayableFingerprintSurface f in GetComponentsInChildren<SprayableFingerprintSurface> (true)) {
			f.desiredEndLerpAlpha = Random.Range (.1f, .55f);
		}

		// Each fingerprint leaves Start with an end alpha drawn from 0.7 to 1.
		foreach (SprayableFingerprintSurface f in GetComponentsInChildren<SprayableFingerprintSurface> (true)) {
			f.desiredEndLerpAlpha = Random.Range (.7f, 1f);
		}

		hasAllFingerprintsPlaced = true;
	}
}
