/*
 * One row of the spawn menu. ConfigureCell shows a prefab's name and its AlgebraScaleObject
 * thumbnail, and SpawnMe hands that prefab to the menu given by SetMenu.
 */
using PolyAndCode.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using NaughtyAttributes;
using UnityEngine.EventSystems;

public class SpawnCell : MonoBehaviour, ICell
{
    public TextMeshProUGUI nameLabel;
    public Image thumbnail;

    [SerializeField]
    private GameObject obj;

    private int _cellIndex;

    ObjectSpawnerMenu menu;
    public void SetMenu(ObjectSpawnerMenu _menu)
    {
        menu = _menu;
    }

    public void ConfigureCell(GameObject obj, int cellIndex)
    {
        _cellIndex = cellIndex;
        this.obj = obj;

        var scaleObj = obj.GetComponent<AlgebraScaleObject>();

        nameLabel.text = obj.name;
        // Creates a new sprite covering the whole texture, with its pivot at the bottom-left
        // corner, on every reconfigure.
        thumbnail.sprite = Sprite.Create(scaleObj.thumbnailTexture, new Rect(0.0f, 0.0f, scaleObj.thumbnailTexture.width, scaleObj.thumbnailTexture.height), Vector2.zero);
    }

    [Button]
    public void SpawnMe()
    {
        menu.SpawnObject(obj);
    }
}
