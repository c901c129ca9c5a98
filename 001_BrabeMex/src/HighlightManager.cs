/*
 * Highlights objects by adding a highlight material to every MeshRenderer and SkinnedMeshRenderer
 * under a GameObject, and later strips that material out again. A list of highlighted root objects
 * makes each Add or Remove act once per object. The Grabbable and Rigidbody overloads forward to
 * the GameObject versions. A static list holds every enabled instance.
 */
using Autohand;
using UnityEngine;
using System.Collections.Generic;
using Unity.XR.CoreUtils;

public class HighlightManager : MonoBehaviour
{
    [SerializeField]
    List<MeshFilter> highlightedMeshFilters = new List<MeshFilter>();
    [SerializeField]
    List<MeshRenderer> highlightedMeshRenderers = new List<MeshRenderer>();
    [SerializeField]
    List<SkinnedMeshRenderer> highlightedSkinnedMeshRenderers = new List<SkinnedMeshRenderer>();

    [SerializeField]
    Material highlightMaterial;


    /// <summary>
    /// Root objects currently highlighted. The Contains checks in Add and Remove keep duplicates
    /// out and make a second Add a no-op.
    /// </summary>
    List<GameObject> highlightedGameObjects = new List<GameObject>();

    /// <summary>
    /// Shared by all instances. OnEnable adds this instance and OnDisable removes it, so the list
    /// holds only enabled managers.
    /// </summary>
    [SerializeField]
    public static List<HighlightManager> activeHighlightManagers = new List<HighlightManager>();



    //Getters
    public List<MeshFilter> GetHighlightedMeshFilters => highlightedMeshFilters;
    public List<MeshRenderer> GetHighlightedMeshRenderers => highlightedMeshRenderers;
    public List<SkinnedMeshRenderer> GetHighlightedSkinnedMeshRenderers => highlightedSkinnedMeshRenderers;

    public Material GetHighlightMaterial => highlightMaterial;



    //MonoBehaviour overrides
    void OnEnable()
    {
        activeHighlightManagers.Add(this);
    }
    void OnDisable()
    {
        activeHighlightManagers.Remove(this);
    }


    void OnApplicationQuit()
    {
    }
    void OnDestroy()
    {
    }
    public void Add(UnityEngine.GameObject objToAdd)

    {
        if (highlightedGameObjects.Contains(objToAdd))
            return; //Already has outline

        highlightedGameObjects.Add(objToAdd);

        var meshRenderers = objToAdd.GetComponentsInChildren<MeshRenderer>();
        var skinMeshRenderers = objToAdd.GetComponentsInChildren<SkinnedMeshRenderer>();
        foreach (var meshRender in meshRenderers)
        {
            MaterialUtils.AddMaterial(meshRender, highlightMaterial);
            // The renderer lists gain one entry per renderer found now. Remove only drops the
            // renderers it finds under the object at removal time.
            highlightedMeshRenderers.Add(meshRender);
        }

        foreach (var skinMeshRender in skinMeshRenderers)
        {
            MaterialUtils.AddMaterial(skinMeshRender, highlightMaterial);
            highlightedSkinnedMeshRenderers.Add(skinMeshRender);
        }
    }    
    public void Remove(UnityEngine.GameObject objToRemove)
    {
        if (!highlightedGameObjects.Contains(objToRemove))
            return; //Has no outline to remove

        highlightedGameObjects.Remove(objToRemove);

        // The entry is already gone from the tracking list before this check, so a destroyed
        // object is still forgotten. Clear relies on this to finish its loop.
        if (objToRemove == null)
            return;
        var meshRenderers = objToRemove.GetComponentsInChildren<MeshRenderer>();
        var skinMeshRenderers = objToRemove.GetComponentsInChildren<SkinnedMeshRenderer>();


        //Mesh renderers being removed
        for (int i = 0; i < meshRenderers.Length; i++)
        {
            highlightedMeshRenderers.Remove(meshRenderers[i]);
            var meshMaterials = new List<Material>(meshRenderers[i].sharedMaterials);
            // If the exact material reference is present, one occurrence is removed. Otherwise
            // every entry whose name without " (Instance)" equals the highlight material's name is
            // removed, so a copy named "Glow (Instance)" matches "Glow".
            if (meshMaterials.Count > 0) //XR Grabbables toggle shading material for throwable / passthrough materials
            {
                if (meshMaterials.Contains(highlightMaterial))
                    meshMaterials.Remove(highlightMaterial);
                else
                {
                    for (int m = meshMaterials.Count - 1; m >= 0; m--)
                        if (meshMaterials[m].name.Replace(" (Instance)", "") == highlightMaterial.name)
                            meshMaterials.RemoveAt(m);
                }
            }
            meshRenderers[i].sharedMaterials = meshMaterials.ToArray();
        }

        //Skinned mesh renderers for models
        for (int i = 0; i < skinMeshRenderers.Length; i++)
        {
            highlightedSkinnedMeshRenderers.Remove(skinMeshRenderers[i]);
            var meshMaterials = new List<Material>(skinMeshRenderers[i].sharedMaterials);
            // Skinned renderers only match the exact material reference, and only one occurrence
            // is removed.
            if (meshMaterials.Count > 0)
                meshMaterials.Remove(highlightMaterial);
            skinMeshRenderers[i].sharedMaterials = meshMaterials.ToArray();
        }
    }    
    public void Add(Grabbable grabbable)
    {
        Add(grabbable.gameObject);
    }    
    public void Remove(Grabbable grabbable)
    {
        Remove(grabbable.gameObject);
    }
    public void Clear()
    {
        // This ends because Remove always takes the first entry out of the list, even when that
        // object has been destroyed.
        while(highlightedGameObjects.Count > 0)
            Remove(highlightedGameObjects[0]);

        highlightedGameObjects.Clear();
    }
    public void Add(Rigidbody rb)
    {
        Add(rb.gameObject);
    }    
    public void Remove(Rigidbody rb)
    {
        Remove(rb.gameObject);
    }
}
