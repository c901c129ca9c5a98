/*
 * Drives the panel for opening a distribution center. During setup, OpenDCSetup and CancelOpen
 * toggle a pending open and the extra setup windows, and ExecuteSetup records a pending open as a
 * date on the center. INitializeOnSetup shows an opening that is already scheduled.
 * FinishConstruction activates the pallet capacity panel and tabs, swaps the mesh material and
 * hides this panel.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OpenDCUI : MonoBehaviour
{
    public DistributionCenter dc;
    public PalletCapacityUI palletCapacityUI;

    public GameObject tabs;
    public MeshRenderer mesh;
    public Material openMaterial;

    public Button acquireButton;
    public Button cancelButton;

    public Text buttonDescription;
    public Text constructionText;

    public bool shouldOpen;

    public List<SetupWindow> windowsToDisplay;

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void INitializeOnSetup()
    {
        // Only the first scheduled date is shown; with no dates the panel is left as it is.
        if (dc != null && dc.openDCDates.Count > 0)
        {
            OpenDC(dc.openDCDates[0]);
        }
    }

    public void OpenDC(UDateTime finishDate)
    {
        // Keeps the acquire button visible but disabled, unlike OpenDCSetup, which hides it and
        // shows cancel instead.
        acquireButton.interactable = false;
        buttonDescription.color = Color.gray;
        constructionText.enabled = true;
        constructionText.text = "Under Construction, will finish on " + finishDate.dateTime.ToShortDateString();
    }

    public void OpenDCSetup()
    {
        acquireButton.gameObject.SetActive(false);
        cancelButton.gameObject.SetActive(true);
        constructionText.enabled = true;
        shouldOpen = true;
        // Fixed finish date; ExecuteSetup records the same date, so the two must change together.
        var finishDate = new System.DateTime(2023, 3, 1);
        constructionText.text = "Under Construction, will finish " + finishDate.ToShortDateString();
        for (int i = 0; i < windowsToDisplay.Count; i++)
        {
            windowsToDisplay[i].shouldDisplay = true;
        }
    }

    public void CancelOpen()
    {
        acquireButton.gameObject.SetActive(true);
        cancelButton.gameObject.SetActive(false);
        constructionText.enabled = false;
        shouldOpen = false;
        for (int i = 0; i < windowsToDisplay.Count; i++)
        {
            windowsToDisplay[i].shouldDisplay = false;
        }
    }

    public void FinishConstruction()
    {
        palletCapacityUI.gameObject.SetActive(true);
        tabs.SetActive(true);
        mesh.material = openMaterial;
        // Hides this panel itself last, after enabling its replacements.
        gameObject.SetActive(false);
    }

    public void ExecuteSetup()
    {
        if (shouldOpen)
        {
            dc.openDCDates.Add((UDateTime)new System.DateTime(2023, 3, 1));
        }
    }
}
