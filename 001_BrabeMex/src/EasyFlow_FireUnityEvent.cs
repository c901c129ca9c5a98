/*
 * Tablet event asset carrying an event index and a delay, serialized as a two-element array.
 */
using System;
using Photon.Pun;
using UnityEngine;

[CreateAssetMenu(fileName = "TabletActionEvent", menuName = "Tablet Scriptable Objects/EasyFlowEvent - Unity Event Fire")]
[Serializable]
public class EasyFlow_FireUnityEvent : BaseTabletEvent
{
    [Header("For instances that require more general things to happen in the scene, just fire a Unity Event!")]
    public int eventIndex;
    [Header("Delay between this sending and the actual Unity Event firing")]
    public float Delay;
    public override void DeserializeData(object[] data)
    {
        // Order must match SerializeData: data[0] is the int index, data[1] the float delay; a
        // cast throws if an element has another type.
        eventIndex = (int)data[0];
        Delay = (float)data[1];
    }

    public override object[] SerializeData()
    {
       return new object[]{eventIndex, Delay};
    }
}
