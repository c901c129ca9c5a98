/*
 * Sets each chosen local scale axis to the input value times scaleMultiplier and leaves the other
 * axes unchanged.
 */
using UnityEngine;

public class SetScale : MonoBehaviour
{
    [SerializeField]
    private float scaleMultiplier = 1;

    public bool setX = true;
    public bool setY = true;
    public bool setZ = true;

    public bool getScaleMultiplierOnAwake;

    private void Awake()
    {
        if (getScaleMultiplierOnAwake)
        {
            // Reads only the x scale: a starting scale of (2,1,1) makes Set(0.5) give 1 on each
            // enabled axis.
            scaleMultiplier = transform.localScale.x;
        }
    }

    public void Set(float val)
    {
        Vector3 v3 = new Vector3();
        v3.x = setX ? val * scaleMultiplier : transform.localScale.x;
        v3.y = setY ? val * scaleMultiplier : transform.localScale.y;
        v3.z = setZ ? val * scaleMultiplier : transform.localScale.z;
        transform.localScale = v3;

    }
}
