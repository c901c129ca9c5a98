/*
 * A Visual Scripting node whose single value output returns PorticoReporting.SessionDuration, read
 * anew each time a connected node asks for it.
 */
using GarbeNix.Reporting;
using Unity.VisualScripting;

namespace GarbeNix.VisualScripting
{
    [UnitTitle("Portico Session Duration")]
    [UnitShortTitle("Session Duration")]
    [UnitSubtitle("GarbeNix")]
    [UnitCategory("GarbeNix/Reporting")]
    [TypeIcon(typeof(float))]
    internal sealed class SessionDurationNode : Unit
    {
        [DoNotSerialize]
        [PortLabelHidden]
        public ValueOutput Output;

        protected override void Definition()
        {
            Output = ValueOutput("Output", _ => PorticoReporting.SessionDuration);
        }
    }
}
