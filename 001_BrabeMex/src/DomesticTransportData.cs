/*
 * Inspector-editable domestic transport option with a less-than-load price table keyed by pallet
 * count.
 */
using UnityEngine;

[System.Serializable]
public class DomesticTransportData
{
    public TransportType type;
    public int quality;
    public int speed;
    public int[] values;
    public float[] weights;
    public int maxLoad;
    public float[] lessThanLoadCosts;
    public int[] breakpoints;
    public float loadCost;

    /// <summary>
    /// Returns the cost at the first i where breakpoints[i] &lt;= count &lt; breakpoints[i+1],
    /// otherwise the last cost. With breakpoints [1,5,10] and count 7 the result is cost[1]; count
    /// 0 falls through to cost[2].
    /// </summary>
    public float GetLessThanLoad(int palletCount)
    {
        for (int i = 0; i < breakpoints.Length; i++)
        {
            if (i >= breakpoints.Length - 1 || (breakpoints[i] <= palletCount && palletCount < breakpoints[i + 1]))
            {
                return lessThanLoadCosts[i];
            }
        }

        return lessThanLoadCosts[lessThanLoadCosts.Length - 1];
    }
}
