/*
 * Inspector-set event name with an optional object list that is shown only when SendObjects is
 * true.
 */
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;

[System.Serializable]
public struct GlobalEventPack
{
    public string EventName;
    public bool SendObjects;
    [ShowIf(nameof(SendObjects))]public List<object> ObjectsToSend;
}
