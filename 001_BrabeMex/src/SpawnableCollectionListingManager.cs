/*
 * Tracks which collection listing is selected and keeps the menu in step with it. The previous
 * listing is deselected, a subcategory is shown, an active search is switched off, and the refresh
 * button appears only for the user-file and layout collections. Selecting by name, selecting the
 * first entry and reselecting the current one all go through the listing's button click handlers.
 * RefreshUserFiles refetches the files, waits until loading has finished, then reselects the
 * current collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using VXR;
using TMPro;

public class SpawnableCollectionListingManager : MonoBehaviour
{
    public List<SpawnableCollectionListing> listOfCollections = new List<SpawnableCollectionListing>();

    public GameObject userFilesNotReady;
    
    private SpawnableCollectionListing currentCollection;
    
    [SerializeField]
    private Toggle searchButton;
    [SerializeField]
    private TextMeshProUGUI searchText;
    [SerializeField]
    private GameObject refreshUserFileButton;
    [SerializeField]
    private GameObject refreshUserFileScreen;

    public void SelectCollection(SpawnableCollectionListing selectedCollection)
    {
        if (currentCollection != null)
        {
            currentCollection.DeSelect();
        }

        currentCollection = selectedCollection;
        if (currentCollection.isSubcategory)
        {
            currentCollection.gameObject.SetActive(true);    
        }

        if (!string.IsNullOrWhiteSpace(searchText.text))
        {
            searchButton.isOn = false;
        }

        refreshUserFileButton.SetActive(currentCollection.Identifier == "internal/userfiles" ||
                                        currentCollection.Identifier == "internal/layouts");
    }

    public void SelectCollection(string name)
    {
        // Matches on Identifier, so a listing with no identifier set is matched by its name text;
        // if nothing matches, the selection is unchanged.
        var collection = listOfCollections.FirstOrDefault(s => s.Identifier == name);
        if (collection != null)
        {
            collection.CollectionButton.onClick?.Invoke();
        }
    }

    public void SelectFirstIfNone()
    {
        // Only acts when nothing is selected yet, so a selection already made is kept.
        if (currentCollection != null)
            return;
        if (listOfCollections.Count > 0)
        {
            listOfCollections[0].CollectionButton.onClick?.Invoke();
        }
    }

    public void SelectCurrent()
    {
        if (currentCollection == null)
            return;
        
        currentCollection.CollectionButton.onClick?.Invoke();
    }

    public void TemporarilyEnableInteraction()
    {
        if (currentCollection == null)
            return;
        currentCollection.CollectionButton.interactable = true;
    }

    public void SelectLayouts()
    {
        SelectCollection("internal/layouts");
    }

    public async void RefreshUserFiles()
    {
        refreshUserFileScreen.SetActive(true);
        try
        {
            await BrabeMex.Startup.VXRAccount.Instance.FetchFilesFromNexus(false);
            // Polls once per frame until layout loading has stopped and, when a spawner exists,
            // its user file collection reports ready; without a spawner only the layout flag holds
            // the loop.
            do
            {
                await Awaitable.NextFrameAsync();
            } while (BrabeMex.Startup.OfficialLayoutListHolder.LoadingLayouts || (CreatorSpace.CreatorRoomObjectSpawner.Instance && !CreatorSpace.CreatorRoomObjectSpawner.Instance.userFileCollectionManager.isReady));
            // Runs the current listing's click handlers again now that the data has reloaded.
            SelectCurrent();
        }
        finally
        {
            // The busy screen is hidden even when fetching throws.
            refreshUserFileScreen.SetActive(false);
        }
    }
}
