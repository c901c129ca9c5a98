/*
 * Two serializable records for raw material orders: one marks an order's quantity from a start
 * date, the other adds an end date and a cost for that period.
 */
using UnityEngine;
using NaughtyAttributes;
using System;

[Serializable]
public class RMDetentionRecord
{
    public UDateTime startDate;
    public RawMaterial rawMaterial;
    public int quantity;
    public int orderNum;

    public RMDetentionRecord(UDateTime startDate_, RawMaterial rawMaterial_, int quantity_, int orderNum_)
    {
        startDate = startDate_;
        rawMaterial = rawMaterial_;
        quantity = quantity_;
        orderNum = orderNum_;
    }

}

[Serializable]
public class RMDetentionCost
{
    public UDateTime startDate;
    public UDateTime endDate;
    public RawMaterial rawMaterial;
    public int orderNum;
    public int quantity;
    public int cost;

    /// <summary>
    /// Copies each argument into its field; no cost is computed here, so the caller supplies it.
    /// </summary>
    public RMDetentionCost(UDateTime startDate_, UDateTime endDate_, RawMaterial rawMaterial_, int orderNum_, int quantity_, int cost_)
    {
        startDate = startDate_;
        endDate = endDate_;
        rawMaterial = rawMaterial_;
        endDate = endDate_;
        orderNum = orderNum_;
        quantity = quantity_;
        cost = cost_;
    }
}
