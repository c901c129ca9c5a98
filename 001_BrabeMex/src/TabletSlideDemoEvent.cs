/*
 * Slide event carrying a description, a slide index and an invoked flag, serialized in that order.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "TabletSlideDemoEvent", menuName = "Tablet Scriptable Objects/TabletSlideDemoEvent")]
public class TabletSlideDemoEvent : BaseTabletEvent {
    public string slideDescription; // The message this event will carry
    public int slideIndex;

    /// <summary>
    /// Set by TabletSlideshowDemo after publishing so each slide's event goes out once; it is
    /// serialized as well, so replayed copies carry its value.
    /// </summary>
    public bool hasAlreadyBeenInvoked;
    public override object[] SerializeData() {
        return new object[] { slideDescription,slideIndex,hasAlreadyBeenInvoked };
    }

    public override void DeserializeData(object[] data) {
        slideDescription = (string)data[0];  // Cast the first element to string
        slideIndex= (int)data[1];
        hasAlreadyBeenInvoked = (bool)data[2];
    }
}
