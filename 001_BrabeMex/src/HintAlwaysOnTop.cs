/*
 * Keeps the hint at the world offset from this object that it had at Start, ignoring rotation and
 * scale.
 */
using UnityEngine;

public class HintAlwaysOnTop : MonoBehaviour
{
    [SerializeField] private Transform hintTransform;

    private Vector3 offset;

    void Start()
    {
        offset = hintTransform.position - transform.position;
    }

    void Update()
    {
        hintTransform.position = transform.position + offset;
    }
}
