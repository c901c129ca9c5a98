/*
 * Grades the pressure-point quiz. The lesson moves to step 3 when every place point holds an
 * object and each of the first nine holds an object with the same name as the point; otherwise it
 * goes back to step 2.
 */
using Autohand;
using UnityEngine;

public class CheckPressurePoints : MonoBehaviour
{
    [SerializeField] PlacePoint[] pressurePoints;
    [SerializeField] LessonSystem lessonSystem;

    bool arrayFilled;

    public void SubmitAnswers()
    {
        arrayFilled = true;

        Debug.Log("Button Pressed");
        foreach (PlacePoint placePoint in pressurePoints)
        {
            if (placePoint.placedObject == null)
            {
                arrayFilled = false;
            }
        }

        Debug.Log(arrayFilled);

        // Short-circuiting means names are compared only when no point is empty; at least nine
        // points are needed, and points past the ninth must be filled but are not name-checked.
        if (arrayFilled == true &&
            pressurePoints[0].placedObject.name == pressurePoints[0].name &&
            pressurePoints[1].placedObject.name == pressurePoints[1].name &&
            pressurePoints[2].placedObject.name == pressurePoints[2].name &&
            pressurePoints[3].placedObject.name == pressurePoints[3].name &&
            pressurePoints[4].placedObject.name == pressurePoints[4].name &&
            pressurePoints[5].placedObject.name == pressurePoints[5].name &&
            pressurePoints[6].placedObject.name == pressurePoints[6].name &&
            pressurePoints[7].placedObject.name == pressurePoints[7].name &&
            pressurePoints[8].placedObject.name == pressurePoints[8].name)
        {
            lessonSystem.ChangeLessonStep(3);
        }

        else
        {
            lessonSystem.ChangeLessonStep(2);
        }
    }
}
