/*
 * Holds a rig, a target position and Euler angles; Teleport applies them to the rig transform,
 * rotation first and then position, and Teleport.TeleportAction hands it out as an Action.
 */
using UnityEngine;
public struct TeleportParameters
{

    private PlayerRig rig;
    private Vector3 position;
    public Vector3 eulerAngles;
    public PlayerRig Rig => rig;
    public Vector3 Position => position;
    public Vector3 EulerAngles => eulerAngles;

    public TeleportParameters(Vector3 position, Vector3 eulerAngles, PlayerRig rig)
    {
        this.position = position;
        this.eulerAngles = eulerAngles;
        this.rig = rig;
    }

    public void Teleport()
    {
        rig.rig.eulerAngles = eulerAngles;
        rig.rig.position = position;
    }
}
