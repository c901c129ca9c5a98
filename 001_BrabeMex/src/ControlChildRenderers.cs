using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Searches for renderer and disables or enables their components.
/// Function: Hides an object and their children when disabled script is called.
/// 
/// Use Case A: Automatically searches and registers renderers already existing in scene if initOnAwake is true, but not for spawned objects, which invokes InitChildrenRenderers after Instantiating.
/// Use Case B: Adding or Removing Prefabs from the Renderers list if your prefab or object initialized and instantiated at runtime to then also import via scripts.
/// </summary>
public class ControlChildRenderers : MonoBehaviour
{
    private List<Renderer> renderers = new List<Renderer>();
    [SerializeField] private List<Renderer> ignoreThese = new List<Renderer>();
    [SerializeField] private bool initOnAwake = true;
    [SerializeField] private bool includeInactives = false;

    private void Awake()
    {
        if (initOnAwake)
        {
            InitChildrenRenderers();
        }
    }

    /// <summary>
    /// Replaces the whole list, so renderers added through AddRenderer before this call are
    /// dropped.
    /// </summary>
    public void InitChildrenRenderers()
    {
        // With includeInactives off, renderers on inactive children are skipped.
        renderers = GetComponentsInChildren<Renderer>(includeInactives).ToList();
    }

    public void EnableRenderers()
    {
        foreach(Renderer r in renderers)
        {
            // Ignored renderers are checked on every call, so entries can be added to ignoreThese
            // at any time.
            if(ignoreThese.Contains(r))
            {
                continue;
            }
            r.enabled = true;
        }
    }

    public void DisableRenderers()
    {
        foreach (Renderer r in renderers)
        {
            if (ignoreThese.Contains(r))
            {
                continue;
            }
            r.enabled = false;
        }
    }

    public void AddRenderer(Renderer renderer)
    {
        // Duplicates are allowed; RemoveRenderer removes only the first matching entry.
        renderers.Add(renderer);
    }

    public void RemoveRenderer(Renderer renderer)
    {
        renderers.Remove(renderer);
    }
}
