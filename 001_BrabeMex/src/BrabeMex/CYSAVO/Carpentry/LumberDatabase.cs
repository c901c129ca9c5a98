/*
 * Maps plank dimensions to plank data. Awake publishes the component as the static instance.
 * OnEnable copies the serialized list into a dictionary keyed by (height, width, length).
 */
using System.Collections.Generic;
using UnityEngine;

namespace BrabeMex.CYSAVO.Carpentry
{
    public class LumberDatabase : MonoBehaviour
    {
        public static LumberDatabase instance;

        [SerializeField]
        private List<WoodenPlankData> addToDictionary = new List<WoodenPlankData>();
        public Dictionary<Vector3, WoodenPlankData> database = new Dictionary<Vector3, WoodenPlankData>();

        private void Awake()
        {
            instance = this;
        }

        private void OnEnable()
        {
            foreach (WoodenPlankData data in addToDictionary)
            {
                // Two entries with the same height, width and length make Dictionary.Add throw an
                // ArgumentException.
                database.Add(new Vector3(data.height, data.width, data.length), data);
            }
        }
    }
}
