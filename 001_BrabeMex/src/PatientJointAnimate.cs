/*
 * When a goniometer is placed on a tagged joint point, looks up that joint's animation mode and
 * range-of-motion target, logs the measurement, plays the matching animation and rotates the
 * goniometer. Removing it resets the animation and goniometer, then disables the place point once
 * the goniometer has left it.
 */
using System.Collections;
using System.Collections.Generic;
using Autohand;
using UnityEngine;
using BrabeMex.Misc;

public class PatientJointAnimate : MonoBehaviour
{
    [SerializeField] private Animator anim;

    private Dictionary<string, (int ID, float RomTarget, float RomWindow)> _jointDictionary;

    void Start()
    {
        // Each joint maps to an Animator Mode value, a target angle in degrees and a window passed
        // to the goniometer.
        _jointDictionary = new Dictionary<string, (int ID, float RomTarget, float RomWindow)>()
        {
            { "head_joint", (1, 60, 3f) },
            { "elbow_joint", (2, 160, 2f) },
            { "shoulder_joint", (3, 180, 4f) },
            { "wrist_joint", (4, 100, 3f) },
            { "knee_joint", (5, 170, 3f) },
            { "hip_joint", (6, 125, 3f) }
        };
    }

    public void ConnectToJoint(PlacePoint p, Grabbable g)
    {
        int id = 0;
        float rom = 0;
        float romWindow = 0;
        
        foreach (KeyValuePair<string, (int, float, float)> kvp in _jointDictionary)
        {
            // The first matching tag wins; if none matches, id stays 0, nothing is logged or
            // animated and the goniometer is rotated to 0.
            if (id == 0 && p.gameObject.IsTaggedAs(kvp.Key))
            {
                id = kvp.Value.Item1;
                rom = kvp.Value.Item2;
                romWindow = kvp.Value.Item3;
                // Logging
                LabReport.Instance.AddWithTimeStamp($"Student measured {kvp.Key} range of motion to be {rom}°");
            }
        }
        
        if (id > 0 && anim)
        {
            anim.SetInteger("Mode", id);
        }
        var goniometer = g.GetComponent<Goniometer>();
        goniometer.grabbable.enabled = false;
        goniometer.RotateGoniometer(rom, romWindow);
    }
    
    public void DisconnectFromJoint(PlacePoint p, Grabbable g)
    {
        if (anim)
        {
            anim.SetInteger("Mode", 0);
        }
        var goniometer = g.GetComponent<Goniometer>();
        goniometer.RotateGoniometer(0, 0);
        goniometer.placePointCheckIncrement(p);
        StartCoroutine(DisablePlacePoint(p, g));
    }

    public IEnumerator DisablePlacePoint(PlacePoint p, Grabbable g)
    {
        // Waits frame by frame until the grabbable no longer references a place point, so the
        // point is not disabled while still holding it.
        while (g.placePoint != null)
        {
            yield return new WaitForEndOfFrame();
        }
        p.enabled = false;
    }
}
