/*
 * Editor helper on a seat's child object. It pins the child at local zero on Awake and draws
 * gizmos for its VXRLSitTrigger. Unless HideGizmos is set, it draws a cyan arrow along the seat's
 * forward axis. When selected, it also draws, for each leave box, a red seat floor, magenta walls
 * on blocked sides and a yellow outline of the box, matching the colliders
 * VXRLSitTrigger.Initialize builds.
 */
using UnityEngine;
using NaughtyAttributes;

public class VXRLSitTriggerInternal : MonoBehaviour
{
    [InfoBox("Please dont move the transform position of this child object.\nPlease only edit the box collider's center/size fields", EInfoBoxType.Warning)]
    public VXRLSitTrigger sitTrigger;

    void Awake()
    {
        // The selected-gizmo matrix uses the seat's transform plus only this child's rotation, so
        // a moved child would be drawn out of place.
        if (transform.localPosition != Vector3.zero)
        {
            Debug.LogError("Please dont move the transform position of this child object. Please only edit the box collider's center/size fields");
            transform.localPosition = Vector3.zero;
        }
    }

    void OnDrawGizmos()
    {
        if (sitTrigger.HideGizmos)
            return;

        Gizmos.color = Color.cyan;
        // The arrow starts 0.125 behind the seat and runs 0.25 forward. Its two head strokes point
        // back at 35 degrees to either side, each 0.125 long.
        Vector3 rayStart = sitTrigger.transform.position + sitTrigger.transform.forward * -0.125f;
        Vector3 rayDir = sitTrigger.transform.forward * 0.25f;
        float rayLenth = 0.125f;
        float rayAngle = 35;
        Gizmos.DrawRay(rayStart , rayDir);
        Vector3 rayLeftRot = (Quaternion.LookRotation(rayDir) * Quaternion.Euler(0, 180 + rayAngle, 0)) * new Vector3(0, 0, 1);
        Vector3 rayRightRot = (Quaternion.LookRotation(rayDir) * Quaternion.Euler(0, 180 - rayAngle, 0)) * new Vector3(0, 0, 1);
        Gizmos.DrawRay(rayStart + rayDir, rayLeftRot * rayLenth);
        Gizmos.DrawRay(rayStart + rayDir, rayRightRot * rayLenth);
    }

    void OnDrawGizmosSelected()
    {
        if (sitTrigger.HideGizmos)
            return;

        BoxCollider[] boxes = sitTrigger.LeavingTrigger.GetComponents<BoxCollider>();
        // Gizmos are drawn in the seat's local space, turned by this child's local rotation, so
        // box centers can be used as given.
        Gizmos.matrix = sitTrigger.transform.localToWorldMatrix * Matrix4x4.Rotate(transform.localRotation);
        foreach (var box in boxes)
        {
            Gizmos.color = Color.red;
            // The red floor is a flat box 0.001 tall at the box's x/z center, like the seat
            // collider Initialize adds.
            Vector3 tempBoxPosition = new Vector3(box.center.x, 0.001f, box.center.z);
            Vector3 tempBoxScale = Vector3.Scale(new Vector3(box.size.x, 0.001f, box.size.z), box.transform.lossyScale) / 2;
            Gizmos.DrawCube(tempBoxPosition, tempBoxScale * 2);

            Gizmos.color = Color.magenta;
            //Front
            if (sitTrigger.exitingWalls.blockFront)
            {
                // Wall placement repeats Initialize's formulas: half the box depth or width out
                // from the center, 0.001 thick.
                Vector3 tempBoxPosition1 = new Vector3(box.center.x, box.center.y, box.center.z + box.size.z / 2f);
                tempBoxScale = Vector3.Scale(new Vector3(box.size.x, box.size.y, 0.001f), box.transform.lossyScale) / 2;
                Gizmos.DrawCube(tempBoxPosition1, tempBoxScale * 2);
            }
            //Back
            if (sitTrigger.exitingWalls.blockBack)
            {
                Vector3 tempBoxPosition1 = new Vector3(box.center.x, box.center.y, box.center.z + (box.size.z / 2f) * -1);
                tempBoxScale = Vector3.Scale(new Vector3(box.size.x, box.size.y, 0.001f), box.transform.lossyScale) / 2;
                Gizmos.DrawCube(tempBoxPosition1, tempBoxScale * 2);
            }
            //Right
            if (sitTrigger.exitingWalls.blockRight)
            {
                Vector3 tempBoxPosition1 = new Vector3(box.center.x + (box.size.x / 2f), box.center.y, box.center.z);
                tempBoxScale = Vector3.Scale(new Vector3(0.001f, box.size.y, box.size.z), box.transform.lossyScale) / 2;
                Gizmos.DrawCube(tempBoxPosition1, tempBoxScale * 2);
            }
            //Left
            if (sitTrigger.exitingWalls.blockLeft)
            {
                Vector3 tempBoxPosition1 = new Vector3(box.center.x + (box.size.x / 2f) * -1, box.center.y, box.center.z);
                tempBoxScale = Vector3.Scale(new Vector3(0.001f, box.size.y, box.size.z), box.transform.lossyScale) / 2;
                Gizmos.DrawCube(tempBoxPosition1, tempBoxScale * 2);
            }

            Gizmos.color = Color.yellow;
            Vector3 boxPos = box.center;
            tempBoxScale = Vector3.Scale(box.size, box.transform.lossyScale) / 2;
            Gizmos.DrawWireCube(boxPos, tempBoxScale * 2);
        }
        // The matrix is reset so the arrow below is drawn in world space.
        Gizmos.matrix = Matrix4x4.identity;

        Gizmos.color = Color.cyan;
        Vector3 rayStart = sitTrigger.transform.position + sitTrigger.transform.forward * -0.125f;
        Vector3 rayDir = sitTrigger.transform.forward * 0.25f;
        float rayLenth = 0.125f;
        float rayAngle = 35;
        Gizmos.DrawRay(rayStart , rayDir);
        Vector3 rayLeftRot = (Quaternion.LookRotation(rayDir) * Quaternion.Euler(0, 180 + rayAngle, 0)) * new Vector3(0, 0, 1);
        Vector3 rayRightRot = (Quaternion.LookRotation(rayDir) * Quaternion.Euler(0, 180 - rayAngle, 0)) * new Vector3(0, 0, 1);
        Gizmos.DrawRay(rayStart + rayDir, rayLeftRot * rayLenth);
        Gizmos.DrawRay(rayStart + rayDir, rayRightRot * rayLenth);
    }
}
