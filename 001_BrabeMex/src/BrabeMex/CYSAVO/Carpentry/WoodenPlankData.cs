/*
 * Asset holding a plank's mesh and its height, width and length, which WoodenPlank reads as
 * inches.
 */
using System;
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    [Serializable]
    [CreateAssetMenu(menuName = "BrabeMex/Create Plank")]
    public class WoodenPlankData : ScriptableObject
    {
        public Action onValueChange;
        public Mesh plankMesh;
        public float height = 1;
        public float width = 8;
        public float length = 12;
    }
}
