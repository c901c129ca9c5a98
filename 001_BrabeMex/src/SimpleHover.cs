/// <summary>
/// Sends the same short haptic pulse when a controller starts and when it stops hovering.
/// </summary>
public class SimpleHover : SimpleMachine
{
    internal override void OnHoverBegin(ControllerInfo cInfo)
    {
        cInfo.SendImpulse(0.7f, 0.02f);
    }

    internal override void OnHoverEnd(ControllerInfo cInfo)
    {
        cInfo.SendImpulse(0.7f, 0.02f);
    }
}
