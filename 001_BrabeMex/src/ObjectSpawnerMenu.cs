/*
 * Lists a collection's prefabs in a recycling scroll view and spawns the one picked. Awake copies
 * the prefabs into elements, which the scroll rect reads through GetItemCount and SetCell, and
 * each cell calls back SpawnObject. A spawn goes to the UserObjectSpawner and starts a cooldown
 * that blocks further spawns and disables the button. Start hooks the spawner's events so that the
 * limit meter, count text and warning follow spawns and removals. On non-master clients the menu
 * can also be hidden by a host setting.
 */
using Photon.Pun;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PolyAndCode.UI;
using UnityEngine.Events;

public class ObjectSpawnerMenu : MonoBehaviourPunCallbacks, IRecyclableScrollRectDataSource
{
    [SerializeField]
    private PhysicalButtonPress buttonObject;
    [SerializeField]
    private GameObject buttonPrefab;
    [SerializeField]
    private ObjectCollection collection;
    [SerializeField]
    private int rows;
    [SerializeField]
    private int cols;
    [SerializeField]
    private Sprite placeholderThumbnail;

    [SerializeField]
    private List<GameObject> elements = new List<GameObject>();

    [SerializeField]
    private RecyclableScrollRect recyclableScrollRect;

    [SerializeField]
    private UserObjectSpawner objectSpawner;

    [SerializeField]
    private float spawnCoolDownTime;
    private bool coolingDown;
    [SerializeField]
    private Transform spawnPoint;

    [Header("Spawn Limit Meter")]
    [SerializeField]
    private Slider spawnLimitSlider;
    [SerializeField]
    private Image spawnLimitSliderFill;
    [SerializeField]
    private TextMeshProUGUI tmpSpawnLimit;
    [SerializeField]
    private Gradient spawnLimitSliderGradient = new Gradient();
    [SerializeField]
    private GameObject spawnLimitWarning;

    public UnityEvent onSpawn;
    public UnityEvent onSpawnFail;

    public void SelectCollection(ObjectCollection collection)
    {
    }

    public void NextPage()
    {
    }

    public void PreviousPage()
    {
    }

    public void SpawnObject(GameObject objToSpawn)
    {
        // coolingDown stays set for the whole cooldown, so spawn requests in that window are
        // dropped rather than queued.
        if (coolingDown)
            return;

        objectSpawner.Spawn(objToSpawn, spawnPoint, false, 0, false, 0);
        onSpawn?.Invoke();

        // Stops every coroutine on this component before starting the new cooldown, so only one
        // cooldown timer runs.
        StopAllCoroutines();
        StartCoroutine(SpawnCoolDownRoutine());
    }

    IEnumerator SpawnCoolDownRoutine()
    {
        coolingDown = true;
        buttonObject.enabled = false;

        yield return new WaitForSeconds(spawnCoolDownTime);

        buttonObject.enabled = true;
        coolingDown = false;
    }

    public int GetItemCount()
    {
        return elements.Count;
    }

    public void SetCell(ICell cell, int index)
    {
        (cell as SpawnCell).ConfigureCell(elements[index], index);
        (cell as SpawnCell).SetMenu(this);
    }

    private void Awake()
    {
        if (objectSpawner == null)
            objectSpawner = FindFirstObjectByType<UserObjectSpawner>();

        recyclableScrollRect.DataSource = this;

        foreach (var p in collection.collection.prefabs)
        {
            elements.Add(p);
        }

        if (PhotonNetwork.InRoom)
        {
            OnJoinedRoom();
        }
    }

    // Start is called before the first frame update
    void Start()
    {
        objectSpawner.onSpawn.AddListener(UpdateSpawnLimitSlider);
        objectSpawner.onDestroySpawned.AddListener(UpdateSpawnLimitSlider);
        objectSpawner.onReachLimit.AddListener(() => spawnLimitWarning.SetActive(true));
        objectSpawner.onUnderLimit.AddListener(() => spawnLimitWarning.SetActive(false));

        // Draws the meter once at start, since the listeners fire only on later spawn changes.
        UpdateSpawnLimitSlider();
    }

    private void UpdateSpawnLimitSlider()
    {
        // The casts keep the division in floating point. For example, 3 spawned with a limit of 12
        // gives 0.25: the slider sits at a quarter, the fill takes the gradient colour at 0.25,
        // and the text reads "3/12".
        float val = (float)objectSpawner.GetSpawnedCount / (float)objectSpawner.spawnLimit;

        spawnLimitSlider.value = val;
        spawnLimitSliderFill.color = spawnLimitSliderGradient.Evaluate(val);

        UpdateSpawnCountText();
    }

    private void UpdateSpawnCountText()
    {
        tmpSpawnLimit.text = $"{objectSpawner.GetSpawnedCount}/{objectSpawner.spawnLimit}";
    }

    /// <summary>
    /// A true value hides the whole menu and false shows it again.
    /// </summary>
    void OnHostSpawnSettingChanged(bool val)
    {
        if (val)
        {
            gameObject.SetActive(false);
        }
        else
        {
            gameObject.SetActive(true);
        }
    }

    public override void OnJoinedRoom()
    {
        // Only non-master clients subscribe, so the master client's menu stays visible whatever
        // the setting.
        if (!PhotonNetwork.IsMasterClient)
        {
            AlgebraScalesManager.instance.OnOnlyHostCanSpawnAndDestroyChange += OnHostSpawnSettingChanged;
        }
    }
}
