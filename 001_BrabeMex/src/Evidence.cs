/*
 * Item asset that adds DNA strings and one of four blood types.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "newItem", menuName = "Utility/Evidence")]
public class Evidence : Item
{
    public string[] dna;

    public BloodType bloodType;

    public enum BloodType
    {
        A,
        B,
        AB,
        O
    }
}
