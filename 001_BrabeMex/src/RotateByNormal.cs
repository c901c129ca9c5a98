/*
 * Maps a 0–1 Value onto one local Euler axis by interpolating between the two angles, swapping
 * them when inverted. With min 0, max 90 and a value of 0.5, the axis is set to 45.
 */
using System;
using UnityEngine;
using SolreTix;

public class RotateByNormal : MonoBehaviour
{
    public float minAngle;
    public float maxAngle;
    public bool invert;
    [SerializeField] private MathAxis axis = MathAxis.Z;
    [SerializeField, Range(0,1)] private float value;

    public float Value
    {
        get => value;
        set
        {
            // While disabled, the value is only stored. OnEnable applies it later.
            if (!enabled) {  this.value = value; return; }
            float angle;
            if(!invert)
            {
                angle = Mathf.Lerp(minAngle, maxAngle, value);
            }
            else
            {
                angle = Mathf.Lerp(maxAngle, minAngle, value);
            }
            Vector3 euler = transform.localEulerAngles;
            euler[(int)axis] = angle;
            transform.localEulerAngles = euler;
            this.value = value;
        }
    }

    void Start()
    {
        Value = value;
    }

    void OnEnable()
    {
        Value = value;
    }

    void OnDisable()
    {
       
    }
}
