using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

/// <summary>
/// Inspector test bed. The button adds an empty Metrics to the serialized component list.
/// </summary>
public class MetricTest : MonoBehaviour
{
    public float s;
    public float hello;

    public Metric IncorrectTime = new TimeMetric(){enabled = true};
    public Metric TotalTime = new TimeMetric(){enabled = true};

    /// <summary>
    /// SerializeReference keeps each entry as its own subclass in the inspector.
    /// </summary>
    [SerializeReference]
    public List<TaskComponent> taskComponents = new List<TaskComponent>();
    [Button("AddComponent", EButtonEnableMode.Always)]
    void AddComponent()
    {
        var metrics = new Metrics();
        taskComponents.Add(metrics);
    }

    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
