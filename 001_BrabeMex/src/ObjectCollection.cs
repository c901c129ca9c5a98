/*
 * Asset holding a tree of named prefab groups, where each Collection can nest further Collections
 * through subCollections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(menuName = "BrabeMex/Object Collection")]
public class ObjectCollection : ScriptableObject
{
    [Serializable]
    public struct Collection
    {
        public string collectionName;
        public List<GameObject> prefabs;
        public Collection[] subCollections;
    }

    public Collection collection;
}
