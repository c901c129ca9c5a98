/*
 * Keeps a transcript of narration text on a canvas that starts hidden. Each message gets an entry
 * prefab and a divider prefab under the content transform, and only the entry is remembered.
 * Opening the canvas makes each stored entry reassign its text. The canvas opens or closes through
 * ToggleTranscript or on a press of the secondary button on the first device of the local player's
 * non-teleport hand, which is checked each FixedUpdate. The first message also registers both
 * prefabs with Photon's prefab pool under fixed names.
 */
using System.Collections.Generic;
using UnityEngine;

public class FertilizationTranscript : MonoBehaviour
{
    [SerializeField]
    private GameObject transcriptEntryPrefab;
    [SerializeField]
    private GameObject transcriptDividerPrefab;
    [SerializeField]
    private Transform contentTransform;
    [SerializeField]
    private GameObject canvasObject;


    private List<FertilizationTranscriptEntry> entries;
    /// <summary>
    /// Button state from the previous FixedUpdate, so that only the change from released to pressed
    /// counts.
    /// </summary>
    private bool cachedYButtonValue;
    private bool isTranscriptOpen;
    private bool hasRegisteredPrefabsToSpawn;


    #region Unity Test Functions
    [NaughtyAttributes.Button("Add To Transcript Test")]
    private void AddTest()
    {
        AddEntryToTranscript("Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test Lorem Ipsum test test ");
    }
    #endregion

    #region Unity Life Cycle Functions
    private void Start()
    {
        canvasObject.gameObject.SetActive(false);
        entries = new List<FertilizationTranscriptEntry>();
    }

    private void FixedUpdate()
    {
        // Nothing is read while the hand is absent or has no devices.
        if (LocalPlayerManager.GetInstance.NonTeleportHand != null)
        {
            if (LocalPlayerManager.GetInstance.NonTeleportHand.ControllerLink.Devices().Count > 0)
            {
                LocalPlayerManager.GetInstance.NonTeleportHand.ControllerLink.Devices()[0].TryGetFeatureValue(Autohand.Demo.XRHandControllerLink.GetCommonButton(Autohand.Demo.CommonButton.secondaryButton), out bool yButton);
                // Holding the button toggles only once. Example: readings false, true, true,
                // false, true toggle on the second and fifth steps.
                if (yButton && yButton != cachedYButtonValue && isTranscriptOpen == false)
                    OpenTranscript();
                else if (yButton && yButton != cachedYButtonValue && isTranscriptOpen == true)
                    CloseTranscript();

                // Stored on every step, so releasing the button re-arms the next press.
                cachedYButtonValue = yButton;
            }
        }
    }
    #endregion
    /// <summary>
    /// Runs the open/close logic and updates bool field
    /// </summary>
    public void ToggleTranscript()
    {
        if (isTranscriptOpen)
        {
            CloseTranscript();
            return;
        }
        OpenTranscript();
    }

    private void OpenTranscript()
    { 
        isTranscriptOpen = true;
        canvasObject.SetActive(true);
        // Entries can be added while the canvas is inactive, so each one resets its text and
        // forces a TextMeshPro mesh update once it is shown.
        foreach (FertilizationTranscriptEntry entry in entries)
            entry.ReassignText();
    }

    private void CloseTranscript()
    {
        isTranscriptOpen = false;
        canvasObject.SetActive(false);
    }

    public void AddEntryToTranscript(string message)
    {
        // The prefabs are registered once, on the first entry.
        if (hasRegisteredPrefabsToSpawn == false)
        {
            Photon.Pun.PhotonNetwork.PrefabPool.RegisterPrefab("TranscriptEntry", transcriptEntryPrefab);
            Photon.Pun.PhotonNetwork.PrefabPool.RegisterPrefab("TranscriptDivider", transcriptDividerPrefab);
            hasRegisteredPrefabsToSpawn = true;
        }

        FertilizationTranscriptEntry entry = Instantiate(transcriptEntryPrefab, Vector3.zero, Quaternion.identity).GetComponent<FertilizationTranscriptEntry>();
        // Setting parent this way keeps the world transform, so the local values are reset to put
        // the entry at the content origin with unit scale.
        entry.transform.parent = contentTransform;
        entry.transform.localPosition = Vector3.zero;
        entry.transform.localRotation = Quaternion.identity;
        entry.transform.localScale = Vector3.one;
        // InitializeText reads the parent's RectTransform, so it must run after the reparenting
        // above.
        entry.InitializeText(message);
        entries.Add(entry);

        // One divider follows each entry, so the content's children alternate between entry and
        // divider.
        GameObject divider = Instantiate(transcriptDividerPrefab, Vector3.zero, Quaternion.identity);
        divider.transform.parent = contentTransform;
        divider.transform.localPosition = Vector3.zero;
        divider.transform.localRotation = Quaternion.identity;
        divider.transform.localScale = Vector3.one;
    }
}
