/*
 * A tablet event asset carrying a notification type and message. SerializeData packs them as
 * message then type, and DeserializeData reads them back in that same order.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "HVNotificationEvent", menuName = "Tablet Scriptable Objects/HVNotificationEvent")]
public class HVNotificationEvent : BaseTabletEvent
{
    public HVNotificationType notificationType;
    public string message;

    public override object[] SerializeData()
    {
        return new object[] { message, notificationType};
    }

    public override void DeserializeData(object[] data)
    {
        message = (string)data[0];
        notificationType = (HVNotificationType)data[1];
    }
}
