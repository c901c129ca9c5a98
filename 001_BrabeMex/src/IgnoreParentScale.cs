/*
 * Sets local scale to the inverse of the parent's local scale times a multiplier after each
 * update, so a parent scaled 2 with multiplier 1 gives 0.5.
 */
using UnityEngine;

public class IgnoreParentScale : MonoBehaviour
{
    [SerializeField] private float scaleMultipler = 1;

    private void LateUpdate()
    {
        transform.localScale = scaleMultipler * new Vector3(
            1 / transform.parent.localScale.x,
            1 / transform.parent.localScale.y,
            1 / transform.parent.localScale.z);
    }
}
