/*
 * Moves the player into and out of the tractor cab. GetIn starts sitting on the seat trigger and
 * sets the teleport freeze for reason Other. GetOut teleports the player to the exit transform and
 * clears that freeze. Each method also logs a timestamped lab report entry.
 */
using Autohand.Demo;
using UnityEngine;

public class EnteringOtherTractor : MonoBehaviour
{
    [SerializeField] private VXRLSitTrigger t7Seat;
    [SerializeField] private Transform exit;
    public void GetIn()
    {
        t7Seat.StartSitting();
        LocalPlayerManager.GetInstance.SetTeleFreezeState(LocalPlayerManager.FreezeReason.Other, true);
        LabReport.Instance.AddWithTimeStamp("Skills Test - Entered cab");


    }

    public void GetOut()
    {
        LocalPlayerManager.GetInstance.ManualTeleportPlayer(exit);
        LocalPlayerManager.GetInstance.SetTeleFreezeState(LocalPlayerManager.FreezeReason.Other, false);
        LabReport.Instance.AddWithTimeStamp("Skills Test - Exited cab");
    }
}
