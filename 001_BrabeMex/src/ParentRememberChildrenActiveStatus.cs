/*
 * Records whether each direct child is active at Start, then restores those states whenever this
 * object is enabled again or ResetHierarchy is called.
 */
using System.Collections.Generic;
using UnityEngine;

public class ParentRememberChildrenActiveStatus : MonoBehaviour
{
    public Dictionary<GameObject, GameObjectDataWrapper> objectStatusDict = new Dictionary<GameObject, GameObjectDataWrapper>();

    private void Start()
    {
        foreach (Transform c in transform)
        {
            objectStatusDict.Add(c.gameObject, new GameObjectDataWrapper(c.gameObject.activeSelf));
        }
    }

    public void ResetHierarchy()
    {
        foreach (var objectStatusData in objectStatusDict)
        {
            objectStatusData.Key.SetActive(objectStatusData.Value.activeSelf);
        }
    }

    private void OnEnable()
    {
        // On the first enable this runs before Start, while the dictionary is still empty, so it
        // only has an effect on later enables.
        ResetHierarchy();
    }

    public struct GameObjectDataWrapper
    {
        public bool activeSelf;

        public GameObjectDataWrapper(bool _activeSelf)
        {
            activeSelf = _activeSelf;
        }
    }
}
