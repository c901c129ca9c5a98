/*
 * Ordered events that ModuleStepManager fires one by one on flagged steps.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TriggerTask : MonoBehaviour
{
    public List<UnityEvent> events;
}
