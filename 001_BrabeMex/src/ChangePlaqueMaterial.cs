/*
 * Applies the assigned material to this object's renderer or to the plaque's renderer, and both
 * paths also activate the shapeName object.
 */
using UnityEngine;

public class ChangePlaqueMaterial : MonoBehaviour
{
    [SerializeField]
    Material material;

    [SerializeField]
    GameObject plaque;

    [SerializeField]
    GameObject shapeName;
    public void SwapMaterial()
    {
        gameObject.GetComponent<MeshRenderer>().material = material;
        shapeName.SetActive(true);
    }

    public void FlipSwappedMaterial()
    {
        plaque.GetComponent<MeshRenderer>().material = material;
        shapeName.SetActive(true);
    }
}
