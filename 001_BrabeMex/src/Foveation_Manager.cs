/*
 * Sets foveated rendering on the XR display. When setOnEnter is on, joining and entering a module
 * applies initialFoveationIntensity. ChangeFoveationLevel can also be called directly with a level
 * from 0 to 1.
 */
using UnityEngine;
using UnityEngine.XR;
using System.Collections.Generic;
using UnityEngine.Playables;
using Photon.Pun;


public class Foveation_Manager : VXRLCallbacksPun
{

    private List<XRDisplaySubsystem> xrDisplays = new List<XRDisplaySubsystem>();

    [Range(0.0f, 1.0f)]
    public float initialFoveationIntensity = 1.0f;

    public bool setOnEnter;

    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        if(setOnEnter)
        {
            ChangeFoveationLevel(initialFoveationIntensity);
        }
    }

    public void ChangeFoveationLevel(float level)
    {
        // Queries the display subsystems into the reused list on every call, so a display that
        // starts later is still found.
        SubsystemManager.GetSubsystems(xrDisplays);
        Debug.Log("SET ATTEMPT");
        // Applies only when exactly one display subsystem exists; with none or with several,
        // nothing changes.
        if (xrDisplays.Count == 1)
        {
            xrDisplays[0].foveatedRenderingLevel = level;
            xrDisplays[0].foveatedRenderingFlags = XRDisplaySubsystem.FoveatedRenderingFlags.GazeAllowed;
        }
    }
	void Start()
	{		
	}
}
