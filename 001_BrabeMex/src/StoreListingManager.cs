/*
 * Empty MonoBehaviour: its Start and Update methods do nothing.
 */
using UnityEngine;

public class StoreListingManager : MonoBehaviour
{
    void Start()
    {
        
    }

    void Update()
    {
        
    }
}
