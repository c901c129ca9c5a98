/*
 * Each frame, reads the SpO2 value from a PulseOximeter, shows it as text, and plots the last
 * MaxDataPoints readings as a line in the LineRenderer's local space.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class PPGGraphController : MonoBehaviour
{
    public TMP_Text SPO2Reading;
    public PulseOximeter PulseOximeter;
    public LineRenderer _lineRenderer;
    public int MaxDataPoints = 50;
    public float GraphWidth = 200f;
    public float GraphHeight = 100f;
    // Start is called before the first frame update
    List<int> _dataPoints = new List<int>();

    void Start()
    {
        _lineRenderer.positionCount = MaxDataPoints;
        // The zero-filled history lets the line span the full width from the first frame.
        for (int i = 0; i < MaxDataPoints; i++)
        {
            _dataPoints.Add(0);
        }
    }

    // Update is called once per frame
    void Update()
    {
        int rawPPGValue = PulseOximeter.GetSPO2Rate();
        SPO2Reading.text = rawPPGValue.ToString();

        // A sliding window: after the first frame the list holds exactly MaxDataPoints values,
        // with the oldest value dropped.
        _dataPoints.Add(rawPPGValue);
        if (_dataPoints.Count > MaxDataPoints)
        {
            _dataPoints.RemoveAt(0);
        }

        _lineRenderer.positionCount = _dataPoints.Count;
        for (int i = 0; i < _dataPoints.Count; i++)
        {
            // With GraphWidth 200 and MaxDataPoints 50, the step is 4, so x runs from -100 at i =
            // 0 to 96 at i = 49.
            float x = i * (GraphWidth / MaxDataPoints) - GraphWidth / 2f;
            // Maps 95 to y = 0 and 100 to GraphHeight/2. For example, 97 gives 2/5 * 50 = 20,
            // while a seeded 0 gives -950.
            float y = (_dataPoints[i] - 95f) / (100f - 95f) * (GraphHeight / 2f);
            _lineRenderer.SetPosition(i, new Vector3(x, y, 0f));
        }
    }
}
