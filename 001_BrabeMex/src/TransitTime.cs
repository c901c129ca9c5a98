/*
 * Inspector-editable transit option: a day range, cost and space arrays, and a hidden index that
 * starts at 2.
 */
using UnityEngine;

[System.Serializable]
public class TransitTime
{
    public int min;
    public int max;
    [HideInInspector] public int index = 2;
    public int[] blockedSpace;
    public int[] fixedCosts;
    public float[] perPoundCost;
}
