/*
 * Animates the goniometer arm's x rotation to a requested angle and shows that angle on two
 * labels. Separately, it counts distinct place points to announce lesson completion.
 * RotateGoniometer sets a delay; Update counts it down, lerps for one second, then snaps to the
 * target and re-enables grabbing.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class Goniometer : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI text1;
    [SerializeField] private TextMeshProUGUI text2;
    [SerializeField] private Transform turnyPart;
    public TextMeshProUGUI lessonText;
    public AudioSource CompleteSource;
    public UnityEvent completeEvent;

    public Autohand.Grabbable grabbable;

    private float _time;
    private float _degrees;
    private float _starting;

    public List<Autohand.PlacePoint> placePoints;
    public int placePointTotal;
    
    public void RotateGoniometer(float degrees, float time)
    {
        _time = time;
        // Rotating to 0 starts from the previous target; any other angle starts from 0. E.g.
        // RotateGoniometer(90, 2) waits 2 s, then moves 0 to 90 over 1 s.
        _starting = degrees == 0 ? _degrees : 0;
        _degrees = degrees;
    }

    private void Update()
    {
        // _time is parked at -5 once finished, which stops both branches.
        if (_time > -1) _time -= Time.deltaTime;
        
        if (_time <= 0 && _time > -1)
        {
            // t = _time + 1 falls from 1 to 0, moving the arm from _starting to _degrees.
            turnyPart.localEulerAngles = Vector3.Lerp(Vector3.right * _degrees, Vector3.right * _starting, _time + 1);
            var f = turnyPart.localEulerAngles.x;
            text1.text = f == 0 ? "" : $"{f:F2}°";
            text2.text = f == 0 ? "" : $"{f:F2}°";
        }
        else if (_time <= -1 && _time > -2)
        {
            turnyPart.localEulerAngles = Vector3.right * _degrees;
            text1.text = _degrees == 0 ? "" : $"{_degrees}°";
            text2.text = _degrees == 0 ? "" : $"{_degrees}°";
            _time = -5;
            if (grabbable != null) grabbable.enabled = true;
        }
    }

    public void placePointCheckIncrement(Autohand.PlacePoint placePoint)
    {
        // Repeated place points are not counted twice; every call after the total is reached
        // replays the completion.
        if(!placePoints.Contains(placePoint))
        {
            placePoints.Add(placePoint);
        }

        if (placePoints.Count >= placePointTotal)
        {
            VXRLTranslationHandler.Translate(lessonText, "cysavo_healthsci_lesson_complete");
            CompleteSource.Play();
            LabReport.Instance.AddWithTimeStamp("Student completed the Symptom Identification Lesson!\n");
        }
    }
}
