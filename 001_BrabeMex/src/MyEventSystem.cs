/*
 * After the usual event processing, and only while the pointer is not over a UI object, hands
 * processing to the first listed input module other than the current one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class MyEventSystem : EventSystem
{
    public List<BaseInputModule> inputModules;

    protected override void Update()
    {
        base.Update();

        if (!IsPointerOverGameObject())
        {
            foreach (var inputModule in inputModules)
            {
                // The current module is disabled if it comes before the first other module; that
                // module is enabled and processed, the loop stops, and UpdateModules refreshes the
                // system's module list.
                if (inputModule == currentInputModule)
                {
                    inputModule.enabled = false;
                }
                else
                {
                    inputModule.enabled = true;
                    inputModule.Process();
                    break;
                }
            }
            UpdateModules();
        }
    }
}
