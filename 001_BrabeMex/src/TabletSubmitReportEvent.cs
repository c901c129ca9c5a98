using TelegramSystem;
using UnityEngine;
[CreateAssetMenu(fileName = "SubmitReportEvent", menuName = "Tablet Scriptable Objects/SubmitReportEvent")]
public class
    TabletSubmitReportEvent : BaseTabletEvent // will provide data to VR once player submits final report in tablet
{
    public override object[] SerializeData() 
    {
        // Carries no payload; the event itself is the signal, and DeserializeData has nothing to
        // read.
        return new object[] { };
    }

    public override void DeserializeData(object[] data)
    {
    }
}
