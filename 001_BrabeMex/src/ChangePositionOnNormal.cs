/*
 * Slides the object's local position between minPos and maxPos. Set and Reset each start a
 * coroutine that raises or lowers a stored 0–1 fraction by 0.1 per frame, and the Value setter
 * turns that fraction into a position. Each start first stops any running coroutine, so only one
 * runs at a time.
 */
using System.Collections;
using UnityEngine;

public class ChangePositionOnNormal : MonoBehaviour
{
    public Vector3 minPos;
    public Vector3 maxPos;

    private float value;

    private Coroutine setRoutine;

    public float Value
    {
        set
        {
            // Here value is the incoming fraction, not the field. Lerp clamps it, so a step that
            // overshoots to 1.1 or -0.1 still lands exactly on maxPos or minPos.
            transform.localPosition = Vector3.Lerp(minPos, maxPos, value);

            this.value = value;
        }
    }

    IEnumerator SetPos()
    {
        while (value < 1f)
        {
            Value = value + 0.1f;

            yield return null;
        }

        setRoutine = null;
    }

    IEnumerator ResetPos()
    {
        while (value > 0f)
        {
            Value = value - 0.1f;

            yield return null;
        }

        setRoutine = null;
    }

    public void Set()
    {
        StopSetRoutine();
        setRoutine = StartCoroutine(SetPos());
    }

    public void Reset()
    {
        StopSetRoutine();
        setRoutine = StartCoroutine(ResetPos());
    }

    private void StopSetRoutine()
    {
        if (setRoutine != null)
        {
            StopCoroutine(setRoutine);
            setRoutine = null;
        }
    }
}
