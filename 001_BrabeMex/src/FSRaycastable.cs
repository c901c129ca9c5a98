/*
 * Makes a scene object pickable as a fire hazard. Start swaps each child mesh renderer's materials
 * for copies prepared with blue emission that is switched off, and ShowHighlight and HideHighlight
 * toggle that emission on the copies. SelectObject plays the particle and sound, raises OnSelect
 * and hides the object; ReinitializeMyself re-parents those effects for the next selection.
 */
using UnityEngine;

public class FSRaycastable : MonoBehaviour
{
    public delegate void FSRaycastableSelectDelegate(FSRaycastable raycastable);
    public FSRaycastableSelectDelegate OnSelect;

    [SerializeField]
    private ParticleSystem particleSys;
    [SerializeField]
    private AudioSource selectedAudioSource;

    public FSRaycastableSO scriptableObject;

    MeshRenderer[] childRenderers;
    Collider col;
    private void Start()
    {
        col = GetComponent<Collider>();

        childRenderers = this.GetComponentsInChildren<MeshRenderer>();
        // Created here, so ShowHighlight and HideHighlight must not run before Start.
        uniqueMaterialsDict = new System.Collections.Generic.Dictionary<Material, Material>();

        AssignMaterialsAndSetupEmission();
    }

    /// <summary>
    /// Maps each original material to its single prepared copy, so a material repeated across slots
    /// is duplicated once and highlighted together.
    /// </summary>
    System.Collections.Generic.Dictionary<Material, Material> uniqueMaterialsDict;

    private void AssignMaterialsAndSetupEmission()
    {
        foreach (var childRenderer in childRenderers)
        {
            Material[] materials = childRenderer.materials;

            for (int i = 0; i < materials.Length; i++)
            {
                Material originalMaterial = materials[i];

                if (uniqueMaterialsDict.ContainsKey(originalMaterial))
                {
                    materials[i] = uniqueMaterialsDict[originalMaterial];
                }
                else
                {
                    Material newMaterial = new Material(originalMaterial);
                    newMaterial.EnableKeyword("_EMISSION");
                    newMaterial.SetColor("_EmissionColor", Color.blue);
                    newMaterial.DisableKeyword("_EMISSION"); // Disable to avoid lighting up from the start
                    
                    uniqueMaterialsDict[originalMaterial] = newMaterial;
                    materials[i] = newMaterial;
                }
            }

            // The modified array must be assigned back for the renderer to use the copies.
            childRenderer.materials = materials;
        }
    }

    public void ShowHighlight()
    {
        foreach (var material in uniqueMaterialsDict.Values)
        {
            material.EnableKeyword("_EMISSION");
        }
    }

    public void HideHighlight()
    {
        foreach (var material in uniqueMaterialsDict.Values)
        {
            material.DisableKeyword("_EMISSION");
        }
    }

    public void SelectObject()
    {
        // Detached so the effect and sound keep playing after this object is deactivated below.
        particleSys.transform.parent = null;
        selectedAudioSource.transform.parent = null;

        particleSys.Play();
        selectedAudioSource.Play();

        OnSelect?.Invoke(this);
        this.gameObject.SetActive(false);
    }

    public void ReinitializeMyself()
    {
        particleSys.transform.parent = this.transform;
        selectedAudioSource.transform.parent = this.transform;
    }

    public void TurnOffCollider()
    {
        col.enabled = false;
    }

    public void TurnOnCollider()
    {
        col.enabled = true;
    }
}
