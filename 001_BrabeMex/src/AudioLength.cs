/*
 * Reports how far a task's dialogue clip has played as a 0 to 1 Value on the ThresholdReader,
 * while the animator's "Enabled" flag follows this component's enabled state. The length comes
 * from the clip in the task's dialogue field, plus a 0 to 1 offset. Enabling restarts the count
 * from zero, and disabling stops it and resets Value to 0.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioLength : ThresholdReader
{
    [SerializeField]
    private GameTask clipTask;

    [SerializeField]
    private Field.Attribute stringAttribute = Field.Attribute.Description;

    [SerializeField]
    private float clipLength = -1;

    [SerializeField]
    private Animator animator;

    private int ANIMATOR_PARAMETER = Animator.StringToHash("Enabled"); 

    [SerializeField, Range(0, 1)]
    private float offset;

    public float Length => clipLength + offset;

    private Coroutine coroutine;

    internal override void Awake()
    {
        base.Awake();
        animator = GetComponent<Animator>();
        if (clipTask.data.GetField<DialogueField>(stringAttribute, out var d))
        {
            // A field with no clip gives a length of 0, so Length is then just the offset.
            clipLength = d.value.clip ? d.value.clip.length : 0;
        }
    }

    private void OnEnable()
    {
        animator.SetBool(ANIMATOR_PARAMETER, true);
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }
        coroutine = StartCoroutine(Wait());
    }

    private void OnDisable()
    {
        animator.SetBool(ANIMATOR_PARAMETER, false);
        if (coroutine != null)
        {
            StopCoroutine(coroutine);
            coroutine = null;
        }
        Value = 0;
    }

    /// <summary>
    /// For example, with a Length of 4, Value is 0.25 after 1 s. t is capped at Length, so the
    /// final Value is exactly 1 and the loop then ends.
    /// </summary>
    private IEnumerator Wait()
    {
        float t = 0;
        Value = 0;
        while (t < Length)
        {
            yield return null;
            t = Mathf.Min(t + Time.deltaTime, Length);
            Value = t/Length;
        }
        coroutine = null;
    }
}
