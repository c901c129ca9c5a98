/*
 * Describes one timed lesson event: its start time and duration, a start and end value, the
 * GameObject it concerns, whether it pauses the lesson, whether it sits on the right, a block
 * index, optional text and one of six event kinds.
 */
using UnityEngine;

public class LessonEvent : MonoBehaviour
{
    public enum LessonEventType
    {
        Image, Video, Question, Whiteboard, Object, Pause
    }

    public float timestamp;
    public float duration = 0;
    public float startValue;
    public float endValue;
    public GameObject lessonObject;
    public bool pauseLesson;
    public bool positionRight;
    public int blockIndex;
    public string text;
    public LessonEventType type;


    /// <summary>
    /// Sets every field except startValue and endValue; text stays null unless it is passed.
    /// </summary>
    public LessonEvent(
        float _timestamp,
        float _duration,
        GameObject _lessonObject,
        bool _pauseLesson,
        bool _positionRight,
        LessonEventType _type,
        int _blockIndex,
        string _text = null
        )
    {
        timestamp = _timestamp;
        duration = _duration;
        lessonObject = _lessonObject;
        pauseLesson = _pauseLesson;
        positionRight = _positionRight;
        type = _type;
        blockIndex = _blockIndex;
        text = _text;
    }

    public void EnableLessonObject()
    {

    }

}
