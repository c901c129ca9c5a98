/*
 * Tablet event carrying one message string, sent as a one-element array and read back from
 * data[0].
 */
using UnityEngine;

[CreateAssetMenu(fileName = "GrabCubeEvent", menuName = "Tablet Scriptable Objects/GrabCubeEvent")]
public class GrabCubeEvent : BaseTabletEvent
{
    public string cubeGrabMessage;

    public override object[] SerializeData() {
        return new object[] { cubeGrabMessage};
    }

    public override void DeserializeData(object[] data) {
        cubeGrabMessage = (string)data[0];
    }

}
