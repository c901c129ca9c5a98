/*
 * Shows one prefab as a toggle cell with its name and thumbnail. Each click flips an on/off flag
 * and greys the button while off. It then passes the object's name and the new flag to
 * AlgebraScalesManager.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlgebraHostObjectButton : MonoBehaviour
{
    public TextMeshProUGUI nameLabel;

    public Image thumbnail;

    int _cellIndex;

    [SerializeField] GameObject obj;

    AlgebraHostObjectMenu menu;

    [SerializeField] public Button button;

    public void SetMenu(AlgebraHostObjectMenu _menu)
    {
        menu = _menu;
    }

    void Start()
    {
        button.onClick.AddListener(() => { DoToggle(); });
    }

    public void ConfigureCell(GameObject obj)
    {
        this.obj = obj;
        // The given object must carry an AlgebraScaleObject with a thumbnail texture, since the
        // sprite below is built from it.
        AlgebraScaleObject asObj = obj.GetComponent<AlgebraScaleObject>();
        nameLabel.text = obj.name;
        // The sprite spans the whole texture and is pivoted at its bottom-left corner.
        thumbnail.sprite = Sprite.Create(asObj.thumbnailTexture, new Rect(0, 0, asObj.thumbnailTexture.width, asObj.thumbnailTexture.height), Vector2.zero);
    }


    /// <summary>
    /// Cells start on, so the first click sends false for the object's weight.
    /// </summary>
    bool isOn = true;
    void DoToggle()
    {
        isOn = !isOn; 
       ColorBlock colors = button.colors;
        if (isOn)
        {
            colors.normalColor = Color.white;
        }
        else
        {
            colors.normalColor = Color.gray;
        }
        button.colors = colors;
        // Uses the name of the object passed to ConfigureCell.
        AlgebraScalesManager.instance.SetObjectWeightKnown(obj.name, isOn);
    }
}
