/*
 * ScriptableObject asset, created from the editor's Create menu, that holds one named list of
 * prefabs.
 */
using System.Collections.Generic;
using UnityEngine;

//Just Some Creator space stuff
[CreateAssetMenu(menuName = "BrabeMex/Creator Space Object Collection")]
public class CreatorSpaceObjectCollection : ScriptableObject
{
    [System.Serializable]
    public struct Collection
    {
        public string collectionName;
        public List<GameObject> prefabs;
    }

    public Collection collection;
}
