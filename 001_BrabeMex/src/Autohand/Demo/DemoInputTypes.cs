/*
 * Demo controller input names for 2D axes, single axes and buttons, each enum ending in none, plus
 * a delegate for smash events pairing smasher and target.
 */
namespace Autohand.Demo
{
    public enum Common2DAxis
    {
        primaryAxis, secondaryAxis, none
    }

    public enum CommonAxis
    {
        trigger, grip, none
    }

    public enum CommonButton
    {
        gripButton,
        menuButton,
        primaryButton,
        secondaryButton,
        triggerButton,
        primary2DAxisClick,
        primary2DAxisTouch,
        secondary2DAxisClick,
        secondary2DAxisTouch,
        primaryTouch,
        secondaryTouch,
        none
    }

    public delegate void SmashEvent(Smasher smasher, Smash smashable);
}
