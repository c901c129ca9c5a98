/*
 * On Start, assigns targetRenderer a random shared material from materials; ChangeMaterial picks
 * again on demand.
 */
using UnityEngine;

public class RandomMaterial : MonoBehaviour
{
    public Renderer targetRenderer;
    public Material[] materials;

    public void Start()
    {
        ChangeMaterial();
    }

    public void ChangeMaterial()
    {
        targetRenderer.sharedMaterial = materials[Random.Range(0, materials.Length)];
    }
}
