/*
 * Tracks whether the player gathered the room's required evidence and switches the scene into the
 * final lab test. Start snapshots the room's physical evidence list. TryGoBackToLab compares the
 * evidence box contents against that snapshot and fills in the go-to-lab popup. EnableFinalTest
 * then swaps the tablet apps, activates the post-house lab, fills the final test table and hides
 * the popup confirm button and the help window.
 */
using Autohand;

using TMPro;
using UnityEngine;

public class BelveTraEvidenceManager : MonoBehaviour
{
	[SerializeField] private LabEvidenceSpawnTable finalTestTable;

	[SerializeField] private GameObject postHouseLabObj;
	[SerializeField] private GameObject activityManagerObj;

	[SerializeField] private ForensicsEvidenceBox evidenceBox;

	[SerializeField] private TextMeshProUGUI goToLabPopupHeader;
	[SerializeField] private TextMeshProUGUI goToLabPopupDescription;
	[SerializeField] private TextMeshProUGUI popupNoButtonText;

	[SerializeField] private GameObject popupConfirmButton;

	[SerializeField] private GameObject lessonSelectHelpWindow;

	[Header ("Apps")]
	[SerializeField] private GameObject lessonSelectionApp;

	[SerializeField] private GameObject suspectDatabaseApp;
	[SerializeField] private GameObject confirmSuspectApp;

	private ForensicsPhysicalEvidence[] startingPhysicalEvidenceInRoom;

	private void Start ()
	{
		// Copied once at Start, so items later added to or removed from the room list do not
		// change what counts as required.
		startingPhysicalEvidenceInRoom = evidenceBox.physicalEvidenceInRoom.ToArray ();
		Debug.LogError (startingPhysicalEvidenceInRoom.Length);
	}

	public void EnableFinalTest ()
	{
		lessonSelectionApp.SetActive (false);
		suspectDatabaseApp.SetActive (true);
		confirmSuspectApp.SetActive (true);


		postHouseLabObj.SetActive (true);
		activityManagerObj.SetActive (false);

		finalTestTable.SetEvidence ();

		popupConfirmButton.SetActive (false);

		lessonSelectHelpWindow.SetActive (false);
	}

	public void TryGoBackToLab ()
	{
		// The confirm button is only turned on in the success branch, and the failure branch
		// changes the texts only.
		if (HasSufficientEvidence ()) {
			goToLabPopupHeader.text = "Great Work";
			goToLabPopupDescription.text = "You have collected sufficient evidence and are ready to head back to the lab.";
			popupConfirmButton.SetActive (true);
			popupNoButtonText.text = "No";
		} else {
			goToLabPopupHeader.text = "Insufficient Evidence Collected";
			goToLabPopupDescription.text = "You haven't yet collected all the evidence you need. Look for objects with fingerprints on them.";
			popupNoButtonText.text = "Return";
		}
	}

	private bool HasSufficientEvidence ()
	{
		// Counts each pair of a snapshot item and a box entry that are the same object. The check
		// needs exactly 2, so two required items both boxed gives 2 and passes, while three
		// matches returns false.
		int correctEvidence = 0;

		for (int i = 0; i < startingPhysicalEvidenceInRoom.Length; i++) {
			foreach (ForensicsPhysicalEvidence f in evidenceBox.evidenceInBox) {
				Debug.LogError ("HAS EVIDENCE");
				if (f == startingPhysicalEvidenceInRoom[i]) {
					Debug.LogError ("CORRECT");
					correctEvidence++;
				}
			}
		}

		if (correctEvidence == 2) {
			return true;
		}

		return false;
	}
}
