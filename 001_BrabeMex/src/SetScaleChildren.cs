/*
 * Forwards a value to each SetScale on this object or its active children that exists at Awake;
 * ones added later are missed.
 */
using UnityEngine;

public class SetScaleChildren : MonoBehaviour
{
    SetScale[] children;

    private void Awake()
    {
        children = GetComponentsInChildren<SetScale>();
    }

    public void SetScale(float val)
    {
        foreach (SetScale child in children)
        {
            child.Set(val);
        }
    }
}
