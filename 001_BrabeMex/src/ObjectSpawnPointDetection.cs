/*
 * Tracks the colliders inside this trigger, except those on LayersThatDontCount, and updates
 * HasObjectInside from their count each LateUpdate. SetRed tints this renderer's own material copy
 * red and fades it back to blue over two seconds, and SetBlue ends the tint.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

public class ObjectSpawnPointDetection : MonoBehaviour
{
    public bool HasObjectInside;
    public Transform ThisSpawnPoint;
    public Renderer thisRenderer;
    public Color blueColor, redColor;
    float redTimer;
    [SerializeField] private int ObjectCount;
    [SerializeField] private List<Collider> ListOfObjects;
    public LayerMask LayersThatDontCount;

    private Material mat;

    private void OnTriggerEnter(Collider other)
    {
        // A collider counts only when its layer's bit is not set in the mask; for layer 8 the test
        // uses bit 1 << 8 = 256.
        if ((LayersThatDontCount.value & (1 << other.gameObject.layer)) == 0)
        {
            ListOfObjects.Add(other);
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if ((LayersThatDontCount.value & (1 << other.gameObject.layer)) == 0)
        {
            ListOfObjects.Remove(other);
        }
    }

    /// <summary>
    /// Destroyed colliders send no exit message, so Unity's null check finds them here and they are
    /// dropped before counting.
    /// </summary>
    private void DetectNulls()
    {
        foreach (Collider collider in ListOfObjects.Where(item => item == null).ToArray())
        {
            ListOfObjects.Remove(collider);
        }
    }

    private void OnDisable()
    {
        if (ListOfObjects.Count > 0)
        {
            ListOfObjects.Clear();
        }
    }
    private void Start()
    {
        // setup the material
        mat = new Material(thisRenderer.material);
        thisRenderer.material = mat;
    }

    private void LateUpdate()
    {
        DetectNulls();

        ObjectCount = ListOfObjects.Count;
        HasObjectInside = ObjectCount != 0;

        //Handle Red Tint
        if (redTimer >= 0)
        {
            // SetRed sets the timer to 2, so after the first decrement the tint fades. With 1
            // second left, InverseLerp gives 0.5, a color halfway between blue and red; at zero or
            // below the color is blue.
            redTimer -= Time.deltaTime;
            if (redTimer >= 2)
            {
                mat.color = redColor;
                return;
            }
            if (redTimer <= 0)
            {
                mat.color = blueColor;
                return;
            }

            float remappedValue = Mathf.InverseLerp(0, 2, redTimer);
            mat.color = Color.Lerp(blueColor, redColor, remappedValue);
        }
        else
        {
            if (mat.color != blueColor)
            {
                mat.color = blueColor;
            }
        }
    }

    public void SetRed()
    {
        redTimer = 2f;
    }

    public void SetBlue()
    {
        redTimer = 0;
    }
}
