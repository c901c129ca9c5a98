/*
 * Particle event trigger settings: fire once, repeat, or repeat on increments or decrements;
 * infinite or counted repeats; and the measured quantity that triggers.
 */
namespace ValriFen.Participle
{
    public enum EventTriggerMode
    {
        OneShot,
        Repeat,
        RepeatByIncrement,
        RepeatByDecrement,
        None
    }

    public enum EventTriggerRepeatCount
    {
        RepeatInfinite,
        RepeatForCount
    }

    public enum EventTriggerType
    {
        TimeLived,
        DistanceTraveled,
        Size,
        RemainingLifetime,
        DistanceTo,
        Frame,
        Custom,
        Speed
    }
}
