/*
 * Fills a grid with one thumbnail button per registered spawnable on this menu's page. Clicking a
 * thumbnail hands its name to the sibling PlayerHandSpawner, which starts the placement timer.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(PhotonView))]
public class SpawnablesMenuController : MonoBehaviourPun
{
    [SerializeField] GameObject previewPrefab;
    [SerializeField] RectTransform grid;
    [SerializeField] string page;
    PlayerHandSpawner _spawner;

    void Start()
    {
        _spawner = GetComponent<PlayerHandSpawner>();
        // Reads the shared lookup, so RoomSpawnList's Awake must have filled it before this Start
        // runs.
        foreach (var kvp in RoomSpawnList.list)
        {
            if (kvp.Value.page != page) continue;

            var id = kvp.Key;
            var value = kvp.Value;
            // The preview prefab must carry an InventoryThumb component.
            var thumb = Instantiate(previewPrefab, grid).GetComponent<InventoryThumb>();

            if (value.image) thumb.image.texture = value.image;
            if (!string.IsNullOrEmpty(value.titleTranslationKey))
            {
                // A translation key takes precedence over the literal title.
                VXRLTranslationHandler.Translate(thumb.title, value.titleTranslationKey);
            }
            else
            {
                thumb.title.text = value.title;
            }

            // id is a fresh local each iteration, so every button keeps its own name.
            thumb.button.onClick.AddListener(() => _spawner.SetSpawnable(id));
        }
    }
}
