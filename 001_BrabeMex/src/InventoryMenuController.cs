/*
 * Rebuilds the local player's inventory list whenever InventoryManager raises its update event,
 * once Init has subscribed. Each rebuild destroys the previous thumbnails, then creates one per
 * item with its title. Each thumbnail's button shows that item's title and description in the
 * detail texts.
 */
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using SELSABEX.AppElements.Utility;

public class InventoryMenuController : MonoBehaviour, IInit
{
    [SerializeField] private Transform listParent;

    [SerializeField] private GameObject thumbnailPrefab;

    [SerializeField]
    // not used due to problems with setting it
    private Image preview;

    [SerializeField] private TextMeshProUGUI title;
    [SerializeField] private TextMeshProUGUI desc;

    private readonly List<GameObject> _activePreviews = new();

    public void Init()
    {
        InventoryManager.OnInventoryUpdate += UpdateInventoryList;
    }

    /// <summary>
    /// Unsubscribes on quit and on destroy so the static event stops calling a controller that is
    /// gone.
    /// </summary>
    private void OnApplicationQuit()
    {
        InventoryManager.OnInventoryUpdate -= UpdateInventoryList;
    }

    private void OnDestroy()
    {
        InventoryManager.OnInventoryUpdate -= UpdateInventoryList;
    }
    
    private void OnPress(Item item)
    {
        title.text = item.title;
        desc.text = item.desc;
    }

    private void UpdateInventoryList()
    {
        Debug.Log("updating list");
        // Old thumbnails are destroyed and forgotten first, so repeated updates don't pile up
        // duplicate entries.
        foreach (var gameObject in _activePreviews)
        {
            Destroy(gameObject);
        }

        _activePreviews.Clear();


        foreach (var item in InventoryManager.GetItems(PhotonNetwork.LocalPlayer.ActorNumber))
        {
            var listItem = Instantiate(thumbnailPrefab, listParent);
            var listItemData = listItem.GetComponent<InventoryThumb>();
            _activePreviews.Add(listItem);

            listItemData.title.text = item.title;
            // The lambda captures this iteration's item, so each button shows its own entry.
            listItemData.button.onClick.AddListener(() => OnPress(item));
        }
    }
}
