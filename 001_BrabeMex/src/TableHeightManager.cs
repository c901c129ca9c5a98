/*
 * Single-instance controller that moves tableGroup vertically in steps of incrementAmount. On
 * Start it takes its height from a TableHeightData found in the scene, which persists across
 * scenes, or else from the group's current y, and applies it. OnUp and OnDown change the height,
 * copy it into the data object's savedHeight so the next scene restores it, and raise
 * OnTableHeightChanged.
 */
using UnityEngine;

public class TableHeightManager : MonoBehaviour
{
    [SerializeField]
    private Transform tableGroup;
    [SerializeField]
    private float maxHeight;
    [SerializeField]
    private float minHeight;
    [SerializeField]
    private float incrementAmount;
    private TableHeightData heightData;
    public float currentHeight;

    public static TableHeightManager Instance { get; private set; }
    public event System.Action OnTableHeightChanged; // Event to notify changes

    private void Awake()
    {
        // A later duplicate destroys its own object, so Instance stays the first manager.
        if (Instance != null && Instance != this) // Destroy all instances except the first one
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }


    private void Start()
    {
        // Returning here also leaves heightData unset, and OnUp and OnDown do nothing while
        // tableGroup is missing.
        if (tableGroup == null)
        {
            Debug.LogWarning("Table group is not assigned.");
            return;
        }

        heightData = FindAnyObjectByType<TableHeightData>();

        if (heightData != null)
        {
            // Restore previous height
            currentHeight = heightData.savedHeight;
        }
        else
        {
            currentHeight = tableGroup.position.y;
        }

        tableGroup.transform.position = new Vector3(tableGroup.transform.position.x, currentHeight, tableGroup.transform.position.z);
    }


    public void OnUp()
    {
        // The bound is checked before stepping, so the height can pass it: with maxHeight 1.0,
        // currentHeight 0.95 and incrementAmount 0.1, one press gives 1.05.
        if (tableGroup != null && currentHeight < maxHeight)
        {
            currentHeight += incrementAmount;
            tableGroup.transform.position = new Vector3(tableGroup.transform.position.x, currentHeight, tableGroup.transform.position.z);

            if (heightData != null)
            {
                heightData.savedHeight = currentHeight;
            }

            OnTableHeightChanged?.Invoke();
        }
    }

    public void OnDown()
    {
        if (tableGroup != null && currentHeight > minHeight)
        {
            currentHeight -= incrementAmount;
            tableGroup.transform.position = new Vector3(tableGroup.transform.position.x, currentHeight, tableGroup.transform.position.z);

            if (heightData != null)
            {
                heightData.savedHeight = currentHeight;
            }

            OnTableHeightChanged?.Invoke();
        }
    }
}
