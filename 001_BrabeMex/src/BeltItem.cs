/*
 * Marks a belt-carried object, caching its own GameObject and current belt.
 */
using UnityEngine;

public class BeltItem : MonoBehaviour
{
    public GameObject item;

    public Belt currentBelt;

    private void Awake()
    {
        item = this.gameObject;
    }
}
