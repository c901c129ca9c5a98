/*
 * Toggles groups of scene objects on and off and keeps their active states in sync through the
 * selection bubble's peer stream. Start counts every object across all groups and then registers
 * as a peer once the bubble is ready. StreamWrite flattens the active flags group by group in a
 * fixed order, and StreamRead applies a flat array back in that same order, so both sides need the
 * same groups with the same sizes.
 */
using System;
using System.Linq;
using UnityEngine;

public class SpawnableToggleGameObject : MonoBehaviour, CreatorSpace.SelectionBubble.IPeer
{
    [Serializable]
    public class GameObjectArray
    {
        public GameObject[] array;
    }

    public GameObjectArray[] objectsToToggle;

    private int totalObjectsInArrays;

    private void Start()
    {
        // Group contents must stay fixed after Start, because StreamWrite sizes its flat buffer
        // from this count.
        totalObjectsInArrays = objectsToToggle.Sum(innerArray => innerArray.array.Length);
        CreatorSpace.SelectionBubble.OnBubbleReady(gameObject, _ =>
        {
            CreatorSpace.SelectionBubble.IPeer Peer = this;
            Peer.RegisterPeer();
        });
    }

    public void RegisterMessages()
    {
    }

    /// <summary>
    /// i indexes objectsToToggle. Each object in that group flips its own state, so a group with
    /// mixed states stays mixed.
    /// </summary>
    public void ToggleObjects(int i)
    {
        foreach (var obj in objectsToToggle[i].array)
        {
            obj.SetActive(!obj.activeSelf);
        }
    }

    public object[] StreamWrite()
    {
        var allObjects = new bool[totalObjectsInArrays];
        var index = 0;
        foreach (var innerArray in objectsToToggle)
        {
            foreach (var obj in innerArray.array)
            {
                allObjects[index++] = obj.activeSelf;
            }
        }

        return new object[] { allObjects };
    }

    public void StreamRead(object[] data)
    {
        if (data == null || data.Length == 0)
        {
            return;
        }

        var allObjects = (bool[])data[0];
        var index = 0;
        foreach (var innerArray in objectsToToggle)
        {
            for (var j = 0; j < innerArray.array.Length; j++)
            {
                innerArray.array[j].SetActive(allObjects[index++]);
            }
        }
    }
}
