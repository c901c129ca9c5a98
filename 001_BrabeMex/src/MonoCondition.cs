using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// Raises onCondition each time the last of its flags becomes true while all the others are true.
/// It listens to the flags in the list from Start, and only while enabled; after changing the
/// list, call UnsubscribeFromFlags before and SubscribeToFlags after.
/// </summary>
public class MonoCondition : MonoBehaviour
{
    public List<MonoFlag> flags = new List<MonoFlag>();
    public UnityEvent onCondition;

    private readonly List<MonoFlag> subscribed = new List<MonoFlag>();
    private bool started;

    private void Start()
    {
        started = true;
        SubscribeToFlags();
    }

    private void OnEnable()
    {
        if (started) { SubscribeToFlags(); }
    }

    private void OnDisable()
    {
        UnsubscribeFromFlags();
    }

    public void SubscribeToFlags()
    {
        UnsubscribeFromFlags();
        foreach (var flag in flags)
        {
            if (flag == null) { continue; }
            flag.onSetTrue.AddListener(Evaluate);
            subscribed.Add(flag);
        }
    }

    public void UnsubscribeFromFlags()
    {
        foreach (var flag in subscribed)
        {
            if (flag != null) { flag.onSetTrue.RemoveListener(Evaluate); }
        }
        subscribed.Clear();
    }

    private void Evaluate()
    {
        foreach (var flag in flags)
        {
            if (flag == null || !flag.Get()) { return; }
        }
        onCondition?.Invoke();
    }
}
