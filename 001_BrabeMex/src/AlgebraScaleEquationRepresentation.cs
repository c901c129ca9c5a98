/*
 * Fills a UI entry with the name and thumbnail of one scale object. SetRepresentedObject stores
 * the object and, when it is not null, builds a sprite from its thumbnail texture and writes its
 * name.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class AlgebraScaleEquationRepresentation : MonoBehaviour
{
    public AlgebraScale algebraScale;
    public AlgebraScaleArm algebraScaleArm;
    private AlgebraScaleObject currentObject;

    [SerializeField] public TextMeshProUGUI tmpName;
    [SerializeField] public TextMeshProUGUI tmpWeight;
    [SerializeField] public TextMeshProUGUI tmpMultiplier;
    [SerializeField] public TextMeshProUGUI tmpPlus;
    [SerializeField] public Image image;

    private void OnEnable()
    {        
    }
    private void OnDisable()
    {
    }
    public void SetRepresentedObject(AlgebraScaleObject algebraScaleObject)
    {
        currentObject = algebraScaleObject;

        // A null object is stored, and the image and name are left unchanged.
        if (currentObject == null)
            return;

        // Makes a new sprite from the whole thumbnail texture with a bottom-left pivot on each
        // call.
        image.sprite = Sprite.Create
        (
            algebraScaleObject.thumbnailTexture,
            new Rect(0, 0, algebraScaleObject.thumbnailTexture.width, algebraScaleObject.thumbnailTexture.height), 
            Vector2.zero
        );

        tmpName.text = algebraScaleObject.objectName;
    }
    public void OnUnitChange()
    {
    }
}
