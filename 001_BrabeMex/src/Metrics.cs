/*
 * Holds metrics in a list that runs parallel to a list of attribute keys, plus a flags field
 * naming which attributes may be looked up. Init passes the task on to every metric after the base
 * component's Init succeeds.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Metrics : TaskComponent
{
    [SerializeReference]
    List<Metric> metrics = new List<Metric>();

    [SerializeField]
    public List<Metric.Attribute> attributes = new List<Metric.Attribute>();

    [SerializeField]
    Metric.Attribute m_key;

    public Metric.Attribute Attributes
    {
        get { return m_key; }
        set { m_key = value; }
    }

    public List<Metric.Attribute> Keys
    {
        get { return attributes; }
        set { attributes = value; }
    }

    public List<Metric> Values
    {
        get { return metrics; }
        set { metrics = value; }
    }

    public int Count
    {
        get { return Keys.Count; }
    }

    public override bool Init(GameTask task)
    {
        if (!base.Init(task))
        {
            return false;
        }

        foreach (var metric in metrics)
        {
            metric.Init(task);
        }

        return true;
    }

    /// <summary>
    /// Returns the first metric of type T, or null if none matches.
    /// </summary>
    Metric GetMetric<T>()
        where T : Metric
    {
        foreach (var metric in metrics)
        {
            if (metric is T)
            {
                return metric;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null when the key's flags are not set in m_key or the key is not in attributes;
    /// otherwise the metric at the same index, so both lists must stay aligned.
    /// </summary>
    public Metric this[Metric.Attribute key]
    {
        get
        {
            if (!m_key.HasFlag(key))
            {
                return null;
            }

            int index = attributes.IndexOf(key);

            if (index < 0)
            {
                return null;
            }

            Debug.Log(index);

            return metrics[index];
        }
    }
}
