/*
 * Filters pointer-event raycasts so that objects whose only enabled colliders are triggers do not
 * block or receive UI pointer events. Raycast runs the normal physics query, then prunes only the
 * entries it added. The check is public and static so other code can apply the same rule to any
 * RaycastResult.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.XR.Interaction.Toolkit.UI;

/// <summary>
/// Physics raycaster that drops hits on objects whose enabled colliders are
/// all triggers. Hits reported by graphic raycasters are left alone.
/// </summary>
public class IgnoreTriggerPhysicsRaycaster : PhysicsRaycaster
{
    public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
    {
        // Entries below this index were added by other raycasters and are never touched.
        int count = resultAppendList.Count;

        base.Raycast(eventData, resultAppendList);

        // Iterates backwards so that RemoveAt does not shift entries that have not yet been
        // checked.
        for (int i = resultAppendList.Count - 1; i >= count; i--)
        {
            if (IsTriggerOnlyPhysicsHit(resultAppendList[i]))
            {
                resultAppendList.RemoveAt(i);
            }
        }
    }

    public static bool IsTriggerOnlyPhysicsHit(RaycastResult hit)
    {
        if (!hit.gameObject)
        {
            return false;
        }

        var module = hit.module;
        // Hits from graphic raycasters are UI elements, not colliders, so they are always kept.
        if (module is GraphicRaycaster || module is TrackedDeviceGraphicRaycaster)
        {
            return false;
        }

        Collider[] colliders = hit.gameObject.GetComponents<Collider>();

        bool foundEnabled = false;

        for (int i = 0; i < colliders.Length; i++)
        {
            if (!colliders[i].enabled)
            {
                continue;
            }

            foundEnabled = true;
            if (!colliders[i].isTrigger)
            {
                return false;
            }
        }

        // An object with no enabled colliders returns false and is kept. It is dropped only if at
        // least one collider is enabled and every enabled one is a trigger.
        return foundEnabled;
    }
}
