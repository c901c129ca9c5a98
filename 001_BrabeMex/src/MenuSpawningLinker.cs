/*
 * Links a creator spawning menu to the room's object spawner. Once the mini menu manager is
 * initialized and uses the creator menu, it finds the spawner and adds this menu's spawn points to
 * it. While that menu is in use, the spawner's spawn areas are shown whenever CanvasToWatch is
 * enabled and hidden when it is not. It also animates the search header, its mask and the scroll
 * view between closed and open sizes. Search queries, lock toggles and delete requests are
 * forwarded to the spawner.
 */
using CreatorSpace;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MenuSpawningLinker : MonoBehaviour
{
    /// <summary>
    /// Resolved on every access rather than cached.
    /// </summary>
    private static MiniMenuManager MiniMenuManager => VXRLMenu.NonLobby.MiniMenuManager;
    public RectTransform SpawnableScrollView;
    public RectTransform SpawnableHeader;
    public RectTransform SpawnableHeaderMask;
    public Transform SpawnableContent;
    public Transform CollectionContent;
    public SpawnableButton SpawnableButtonPrefab;
    public SpawnableCollectionListing CollectionButtonPrefab;
    public SpawnableCollectionListing LockedCollectionButtonPrefab;
    public Canvas CanvasToWatch;

    /// <summary>
    /// Last canvas state passed to ToggleSpawnAreas, so the spawn areas are switched only when that
    /// state changes.
    /// </summary>
    bool ObjectOn;
    public CreatorRoomObjectSpawner ObjectSpawner;

    public List<ObjectSpawnPointDetection> Spawners;
    //SearchBar Data
    float searchMoveDuration = 0.1f;
    /// <summary>
    /// Start values are the closed search layout and end values the open one. Opening grows the
    /// header by 95 and the mask by 125, and shrinks the scroll view by 95.
    /// </summary>
    Vector2 startMask = Vector2.zero;
    Vector2 endMask = new Vector2(0, 125);

    Vector2 startHeader = new Vector2(0, 255);
    Vector2 endHeader = new Vector2(0, 350);

    Vector2 startScrollView = new Vector2(0, 685);
    Vector2 endScrollView = new Vector2(0, 590);

    public UnityEngine.Events.UnityEvent openSearch;
    public UnityEngine.Events.UnityEvent closeSearch;

    public UnityEngine.Events.UnityEvent searchIsBlank;
    public UnityEngine.Events.UnityEvent searchIsNotBlank;

    /// <summary>
    /// Set while an open or close animation runs, and cleared when it finishes or is cut short.
    /// </summary>
    private Coroutine searchMoveCoroutine;

    private void OnEnable()
    {
        // Runs again on every enable.
        StartCoroutine(SetupRoutine());
    }

    private IEnumerator SetupRoutine()
    {
        // Polls at the end of every frame until the manager reports initialized.
        while (!MiniMenuManager.initialized)
        {
            yield return new WaitForEndOfFrame();
        }

        if (!MiniMenuManager.useCreatorMenu)
        {
            yield break;
        }

        // Inactive spawners are included in the search.
        ObjectSpawner = FindFirstObjectByType<CreatorRoomObjectSpawner>(FindObjectsInactive.Include);

        foreach (ObjectSpawnPointDetection o in Spawners)
        {
            ObjectSpawner.AvailableSpawnPoints.Add(o);
        }
    }

    public void ToggleSpawnAreas(bool toggle)
    {
        //If there is no spawner component do nothing
        if (ObjectSpawner == null || ObjectSpawner.AvailableSpawnPoints.Count < 1)
        {
            return;
        }

        foreach (ObjectSpawnPointDetection o in ObjectSpawner.AvailableSpawnPoints)
        {
            // Each point's parent object is switched, not the point itself.
            o.transform.parent.gameObject.SetActive(toggle);
        }
    }

    public void ToggleLocked(bool toggle)
    {
        ObjectSpawner.SpawnLockedToggle(toggle);
    }

    public void DeleteAll(bool IncludeEveryone)
    {
        CreatorRoomObjectSpawner.DeleteAll(IncludeEveryone);
    }

    private void Update()
    {
        if (!MiniMenuManager.useCreatorMenu)
        {
            return;
        }

        if (!ObjectOn && CanvasToWatch.enabled)
        {
            ToggleSpawnAreas(CanvasToWatch.enabled);
            ObjectOn = true;
        }
        if (ObjectOn && !CanvasToWatch.enabled)
        {
            ToggleSpawnAreas(CanvasToWatch.enabled);
            ObjectOn = false;
        }
    }

    #region Search Section
    public void OpenSearch()
    {
        // Calling again while an animation runs stops it and jumps straight to the fully open
        // layout, whichever direction was running.
        if (searchMoveCoroutine == null)
        {
            searchMoveCoroutine = StartCoroutine(OpenSearchCoroutine());
            return;
        }

        StopCoroutine(searchMoveCoroutine);
        searchMoveCoroutine = null;
        FinishOpenSearch();
    }

    public void CloseSearch()
    {
        // Likewise, a call during any animation snaps to the closed layout.
        if (searchMoveCoroutine == null)
        {
            searchMoveCoroutine = StartCoroutine(CloseSearchCoroutine());
            return;
        }

        StopCoroutine(searchMoveCoroutine);
        searchMoveCoroutine = null;
        FinishCloseSearch();
    }

    private IEnumerator OpenSearchCoroutine()
    {
        float timeElapsed = 0;
        // Example: with the 0.1 second duration, at 0.05 seconds the header is halfway, at size
        // (0, 302.5). The last frame stops short of the end, so FinishOpenSearch then sets the
        // exact open sizes.
        while (timeElapsed < searchMoveDuration)
        {
            SpawnableHeader.sizeDelta = Vector2.Lerp(startHeader, endHeader, timeElapsed / searchMoveDuration);
            SpawnableHeaderMask.sizeDelta = Vector2.Lerp(startMask, endMask, timeElapsed / searchMoveDuration);

            SpawnableScrollView.sizeDelta = Vector2.Lerp(startScrollView, endScrollView, timeElapsed / searchMoveDuration);

            timeElapsed += Time.deltaTime;
            yield return null;
        }

        searchMoveCoroutine = null;
        // Cleared first, so OpenSearch or CloseSearch called from openSearch's listeners starts a
        // new animation.
        FinishOpenSearch();
    }

    private IEnumerator CloseSearchCoroutine()
    {
        float timeElapsed = 0;
        while (timeElapsed < searchMoveDuration)
        {
            SpawnableHeader.sizeDelta = Vector2.Lerp(endHeader, startHeader, timeElapsed / searchMoveDuration);
            SpawnableHeaderMask.sizeDelta = Vector2.Lerp(endMask, startMask, timeElapsed / searchMoveDuration);

            SpawnableScrollView.sizeDelta = Vector2.Lerp(endScrollView, startScrollView, timeElapsed / searchMoveDuration);


            timeElapsed += Time.deltaTime;
            yield return null;
        }

        searchMoveCoroutine = null;
        FinishCloseSearch();
    }

    /// <summary>
    /// Public, so it can also be called directly to snap the layout open and raise openSearch.
    /// </summary>
    public void FinishOpenSearch()
    {
        SpawnableHeader.sizeDelta = endHeader;
        SpawnableHeaderMask.sizeDelta = endMask;

        SpawnableScrollView.sizeDelta = endScrollView;

        openSearch?.Invoke();
    }

    public void FinishCloseSearch()
    {
        SpawnableHeader.sizeDelta = startHeader;
        SpawnableHeaderMask.sizeDelta = startMask;

        SpawnableScrollView.sizeDelta = startScrollView;

        closeSearch?.Invoke();
    }

    /// <summary>
    /// Queries are ignored while no spawner is set.
    /// </summary>
    public void Search(string searchQuery)
    {
        if (ObjectSpawner != null)
        {
            ObjectSpawner.StartSearch(searchQuery);
        }
    }
    #endregion
}
