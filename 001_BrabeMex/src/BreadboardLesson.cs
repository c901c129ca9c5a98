/// <summary>
/// Three lessons numbered 0 to 2, with LessonTwo as the zero value.
/// </summary>
public enum BreadboardLesson
{
    LessonTwo,
    LessonThree,
    LessonFour
}
