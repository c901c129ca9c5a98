/*
 * Base for components that apply a scene-wide change while at least one instance of their concrete
 * type exists. A static table counts live instances per runtime type name. Awake counts this
 * instance, can delete other spawned bubbles that carry the same swapper type, and then calls
 * WhenAwake. OnDestroy calls WhenLastDestroyed only when that type's count drops to zero.
 */
using System.Collections.Generic;
using CreatorSpace;
using UnityEngine;

public abstract class AbstractSwapper : ColorPickerTarget
{
    [SerializeField]
    private bool deleteOtherInstances = true;
    private static readonly Dictionary<string, int> CountTable = new();

    protected abstract void WhenLastDestroyed();
    protected abstract void WhenAwake();
    protected abstract void WhenScaled(float scale);

    private int Count
    {
        get => CountTable.GetValueOrDefault(GetType().Name, 0);
        set => CountTable[GetType().Name] = value;
    }
    private void OnDestroy()
    {
        // With two live floor swappers the count is 2: destroying one leaves 1 and returns, and
        // destroying the second reaches 0 and triggers the restore.
        var newCount = --Count;
        if (newCount > 0)
        {
            return;
        }
        WhenLastDestroyed();
    }

    private void Awake()
    {
        // This instance is counted before the deletion loop, so if deleting a replaced instance
        // destroys its swapper, the count stays above zero and this swap is not undone.
        Count++;

        if (deleteOtherInstances)
        {
            foreach (var b in SelectionBubble.Registry.GetBubbles())
            {
                var go = b.Spawnable;
                if (!go)
                {
                    continue;
                }
                var c = go.GetComponent<AbstractSwapper>();
                if (!c)
                {
                    continue;
                }
                if (c == this)
                {
                    continue;
                }
                // Only an exact runtime type match is deleted, so a skybox swapper never removes a
                // floor swapper.
                if (c.GetType() != GetType())
                {
                    continue;
                }
                CreatorRoomObjectSpawner.DeleteSpawnable(b);
            }
        }
        WhenAwake();
    }

    protected virtual void Update()
    {
        // Only the x component of the local scale is passed on; y and z are ignored.
        var scale = transform.localScale.x;
        WhenScaled(scale);
    }
}
