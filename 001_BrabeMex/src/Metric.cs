/*
 * Base for values recorded about a GameTask: Init succeeds only once and only while enabled, and
 * the generic form reports T as its Type and exposes a typed Value. Attribute is a flags enum used
 * as lookup keys.
 */
using System;
using UnityEngine;

[Serializable]
public class Metric
{
    public Metrics metrics;
    public string valueTag;
    public Metric.Attribute attribute;

    [NonSerialized]
    protected bool initialized;

    public bool enabled = true;

    public virtual Type Type
    {
        get { return null; }
    }

    /// <summary>
    /// Returns false on repeat calls or when disabled, so overrides can skip their own setup by
    /// checking the base result.
    /// </summary>
    public virtual bool Init(GameTask task)
    {
        if (initialized || !enabled)
        {
            return false;
        }

        initialized = true;
        return true;
    }

    [Flags]
    public enum Attribute
    {
        None = 0,
        ElapsedTime = 2,
        Evaluation = 4,
        Quiz = 8,
        All = -1,
    }
}

[Serializable]
public class Metric<T> : Metric
{
    public virtual T Value
    {
        get { return default(T); }
    }

    public override Type Type
    {
        get { return typeof(T); }
    }

    public override bool Init(GameTask task)
    {
        if (!base.Init(task))
        {
            return false;
        }

        initialized = true;
        return true;
    }
}
