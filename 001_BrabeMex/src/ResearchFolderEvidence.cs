/*
 * Unfolds a folder when it is grabbed. The grab event starts a per-frame blend of the mesh's first
 * blend shape from 0 toward 100. When the blend reaches its end, the flat collider is swapped for
 * the expanded ones.
 */
using System.Collections.Generic;

using NaughtyAttributes;

using UnityEngine;

public class ResearchFolderEvidence : MonoBehaviour
{
	[SerializeField] private float folderBlendSpeed = 2f;

	private float desiredFolderEndBlendProgress = 100f;
	private Autohand.Grabbable grabComponent;

	private bool isBlending = false;

	private float folderBlendProgress = 0f;

	[SerializeField]
	private List<GameObject> expandedColliders;

	[SerializeField]
	private GameObject flatCollider;

	private SkinnedMeshRenderer folderSkinnedMeshRenderer;

	[Button("Test Blend")]
	private void TestBlend()
	{
		// BlendShape ignores its arguments, so nulls are enough.
		BlendShape(null, null);
	}

	// Start is called before the first frame update
	void Start()
    {
		grabComponent = GetComponent<Autohand.Grabbable>();
		grabComponent.OnGrabEvent += BlendShape;

		folderSkinnedMeshRenderer = this.GetComponent<SkinnedMeshRenderer>();

		foreach (GameObject expColl in expandedColliders) {
			expColl.SetActive(false);
		}

		flatCollider.SetActive(true);
	}

	// Update is called once per frame
	void Update()
	{
		if (isBlending) {
			// The weight rises by folderBlendSpeed every frame, with no scaling by time. At the
			// default of 2 it takes 50 frames to reach 100, after which the else branch clamps it
			// and swaps the colliders.
			if (folderBlendProgress < desiredFolderEndBlendProgress) {
				folderSkinnedMeshRenderer.SetBlendShapeWeight(0, folderBlendProgress);
				folderBlendProgress += folderBlendSpeed;
			} else {
				folderBlendProgress = desiredFolderEndBlendProgress;
				folderSkinnedMeshRenderer.SetBlendShapeWeight(0, desiredFolderEndBlendProgress);
				isBlending = false;

				foreach (GameObject expColl in expandedColliders) {
					expColl.SetActive(true);
				}

				flatCollider.SetActive(false);
			}
		}
	}

    private void BlendShape(Autohand.Hand hand, Autohand.Grabbable grabbable)
    {
		isBlending = true;
	}
}
