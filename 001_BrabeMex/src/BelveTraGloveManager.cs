/*
 * Records whether each hand currently wears a glove by listening to the applicator's apply events
 * and the disposal's remove events, and exposes the flags through a static Instance.
 */
using Autohand;

using UnityEngine;

public class BelveTraGloveManager : MonoBehaviour
{
	public static BelveTraGloveManager Instance;

	[SerializeField] private GlovesApplicator glovesApplicator;
	[SerializeField] private GloveDisposal glovesDisposal;

	public bool hasLeftGloveOn { get; private set; } = false;
	public bool hasRightGloveOn { get; private set; } = false;

	private void Start ()
	{
		// Instance is assigned in Start, so it stays null until this component's Start has run.
		Instance = this;

		Instance.glovesApplicator.OnLeftGloveApply += () => { Instance.hasLeftGloveOn = true; };
		Instance.glovesApplicator.OnRightGloveApply += () => { Instance.hasRightGloveOn = true; };

		Instance.glovesDisposal.OnLeftGloveRemove += () => { Instance.hasLeftGloveOn = false; };
		Instance.glovesDisposal.OnRightGloveRemove += () => { Instance.hasRightGloveOn = false; };
	}
}
