/*
 * A child sidebar entry tied to one UI page, with its label built from a unit number and a
 * translated title. Clicking it does not highlight it directly; it raises OnHighlightRequest with
 * itself, and whoever listens decides which entry to highlight and calls Highlight or Unhighlight.
 */
using Autohand;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BrabeMex.Misc;

public class LVEChildSidebarEntry : LVESidebarEntryBase {
    public delegate void OnHighlightRequestDelegate(LVEChildSidebarEntry me);
    public event OnHighlightRequestDelegate OnHighlightRequest;
    public LVEUIPage Page => associatedPage;
	const string HighlightColorHex = "#69C2FF";


	[SerializeField] LVEUIPage associatedPage;
	[SerializeField] Image highlightBackground;
	[SerializeField] TextMeshProUGUI unitNumberLabel;
	[SerializeField] string highlightableString;
	[SerializeField] string translationKey;

	VXRLTranslation unselectedLabel;
	VXRLTranslation selectedLabel;

	protected override void Awake() {
		base.Awake();
		VXRLTranslation unitNumberTrans = highlightableString;
		VXRLTranslation translateKey = new VXRLTranslation(translationKey);

		// The <space=25> tag inserts horizontal space between unit number and title; the selected
		// variant below differs only by wrapping the unit number in a color tag.
		unselectedLabel = VXRLTranslation.AsFormatting("{0}<space=25>{1}", unitNumberTrans, translateKey);

		selectedLabel = VXRLTranslation.AsFormatting("<color=#69C2FF>{0}</color><space=25>{1}", unitNumberTrans, translateKey);

		if (unitNumberLabel != null) {
			unitNumberLabel.Translate(unselectedLabel);
		}
	}

	/// <summary>
	/// Only raises the request event; with no subscribers a click changes nothing on screen.
	/// </summary>
	protected override void OnClick() {
		OnHighlightRequest?.Invoke(this);
	}

	/// <summary>
	/// Turns on the background and swaps in the colored label; Unhighlight reverses both, and each
	/// step is skipped when its reference is missing.
	/// </summary>
	public override void Highlight() {
		if (highlightBackground != null) {
			highlightBackground.enabled = true;
		}

		if (unitNumberLabel != null) {
			unitNumberLabel.Translate(selectedLabel);
		}
	}

	public override void Unhighlight() {
		if (highlightBackground != null) {
			highlightBackground.enabled = false;
		}

		if (unitNumberLabel != null) {
			unitNumberLabel.Translate(unselectedLabel);
		}
	}
}
