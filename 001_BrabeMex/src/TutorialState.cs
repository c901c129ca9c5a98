/// <summary>
/// Seven tutorial slides, from SlideOne as 0 to SlideSeven as 6.
/// </summary>
public enum TutorialState
{
    SlideOne,
    SlideTwo,
    SlideThree,
    SlideFour,
    SlideFive,
    SlideSix,
    SlideSeven
}
