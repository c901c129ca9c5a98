/*
 * Draws a LineRenderer through a list of transforms. The positions are rewritten every frame, so
 * points moved or swapped with ChangePoint show up on the next Update.
 */
using UnityEngine;
using UnityEngine.Rendering;


[RequireComponent(typeof(LineRenderer))]
public class LineController : MonoBehaviour
{
    private LineRenderer _lineRenderer;
    [SerializeField] private Transform[] _linePointTransforms;

    void Start()
    {
        _lineRenderer = GetComponent<LineRenderer>();
    }

    void Update()
    {
        _lineRenderer.positionCount = _linePointTransforms.Length;

        for (int i = 0; i < _linePointTransforms.Length; i++)
        {
            _lineRenderer.SetPosition(i, _linePointTransforms[i].position);
        }
    }

    public void ChangePoint(int index, Transform point)
    {
        // This is true only when index is below Length; for example, with 3 points index 2 is
        // replaced and index 3 is ignored.
        if(_linePointTransforms.Length >= index + 1)
        {
            _linePointTransforms[index] = point;
        }
    }

    /// <summary>
    /// Returns null when index is at or past the end of the array.
    /// </summary>
    public Transform GetPoint(int index)
    {
        if (_linePointTransforms.Length >= index + 1)
        {
            return _linePointTransforms[index];
        }

        return null;
    }
}
