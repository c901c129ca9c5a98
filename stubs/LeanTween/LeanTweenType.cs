// Stands in for LeanTween's LeanTweenType: the easing curves the callers pick.
public enum LeanTweenType
{
    notUsed, linear, clamp,
    easeInQuad, easeOutQuad, easeInOutQuad,
    easeInCubic, easeOutCubic, easeInOutCubic,
    easeOutQuint, easeOutExpo,
    easeInSine, easeOutSine, easeInOutSine,
    easeInBack, easeOutBack,
    easeOutBounce, easeInElastic, easeOutElastic, easeSpring,
}
