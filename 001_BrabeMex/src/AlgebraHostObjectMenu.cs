/*
 * On Awake, builds one AlgebraHostObjectButton for each prefab in the collection. Each button is
 * parented under the grid placer and configured with its prefab, and one PlaceInGrid call then
 * lays them all out.
 */
using System.Collections.Generic;
using UnityEngine;

public class AlgebraHostObjectMenu : MonoBehaviour
{
    [SerializeField] private PhysicalButtonPress buttonObject;
    [SerializeField] private GameObject buttonPrefab;
    [SerializeField] ObjectCollection collection;
    [SerializeField] int rows;
    [SerializeField] int cols;
    [SerializeField] Sprite placeholderThumbnail;
    [SerializeField] List<AlgebraHostObjectButton> elements = new List<AlgebraHostObjectButton>();
    [SerializeField] PlaceObjectsInGrid placeObjectsInGrid;

    private void Awake()
    {
        foreach (GameObject obj in collection.collection.prefabs)
        {
            GameObject buttonObj = GameObject.Instantiate(buttonPrefab, placeObjectsInGrid.transform);
            buttonObj.transform.localPosition = Vector3.one;
            buttonObj.GetComponent<AlgebraHostObjectButton>().ConfigureCell(obj);
        }
        // Runs once after the loop, so the grid sees every button.
        placeObjectsInGrid.PlaceInGrid();
    }
}
