/*
 * Tablet event with a byte ID, a name and a message, serialized in the order name, ID, message.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SampleTabletEvent", menuName = "Tablet Scriptable Objects/SampleTabletEvent")]
public class SampleTabletEvent : BaseTabletEvent
{
    public byte eventID;
    public string eventName;
    public string message;

    public override object[] SerializeData() {
        return new object[] {eventName, eventID, message };
    }

    public override void DeserializeData(object[] data) {
        eventName = (string)data[0];
        // Indices follow SerializeData's order, not the field order, so eventID is data[1].
        eventID = (byte)data[1];
        message = (string)data[2];
    }

}
