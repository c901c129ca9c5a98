/*
 * Records the object's layer in Awake, which runs early because of the execution order, then 0.1
 * seconds later writes it back, overwriting any layer change made meanwhile. With includeChildren
 * every descendant gets the root's recorded layer, not its own.
 */
using UnityEngine;

[DefaultExecutionOrder(-100000)]
public class IgnoreHandLayer : MonoBehaviour
{
    public bool includeChildren = true;

    int startLayer;

    void Awake()
    {
        startLayer = gameObject.layer;
        Invoke("LateStart", 0.1f);
    }

    void LateStart()
    {
        if (includeChildren)
            SetLayerRecursive(transform, startLayer);
        else
            transform.gameObject.layer = startLayer;
    }

    internal void SetLayerRecursive(Transform obj, int newLayer)
    {
        obj.gameObject.layer = newLayer;

        for(int i = 0; i < obj.childCount; i++)
            SetLayerRecursive(obj.GetChild(i), newLayer);
    }
}
