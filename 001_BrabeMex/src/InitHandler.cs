/*
 * Calls Init on each OrganGalleryRespawner in initList, logging each one. After the first
 * InitItems call, further calls return at once. InitItemsByPriority only performs the same check.
 */
using System.Collections.Generic;
using UnityEngine;

public class InitHandler : MonoBehaviour
{
    public List<OrganGalleryRespawner> initList;

    bool initializationFinish = false;
    public void InitItems()
    {
        if (initializationFinish)
            return;

        foreach (var item in initList)
        {
            item.Init();
            Debug.Log(string.Format("Item Initializing: {0}", item));
        }
        initializationFinish = true;
    }

    public void InitItemsByPriority()
    {
        if (initializationFinish)
            return;
    }
}
