/*
 * Links an organ object to its OrganData and its correctly-placed flag.
 */
using UnityEngine;

public class OrganCardData : MonoBehaviour
{
    public OrganData data;
    public bool isPlaced;
}
