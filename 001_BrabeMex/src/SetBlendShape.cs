/*
 * Drives one blend shape from an input value that is scaled by 100, so 0.25 gives a weight of 25.
 */
using UnityEngine;

public class SetBlendShape : MonoBehaviour
{
    [SerializeField]
    private SkinnedMeshRenderer renderer;

    [SerializeField]
    private int index;

    public void Set(float val)
    {
        renderer.SetBlendShapeWeight(index, val * 100);
    }

    public void SetIndex(int newIndex)
    {
        index = newIndex;
    }
}
