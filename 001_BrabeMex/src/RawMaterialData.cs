using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using System;
using Random=UnityEngine.Random;

/// <summary>
/// Holds the state for one material: its daily records, the orders placed, and its pricing and
/// planning figures.
/// </summary>
[Serializable]
public class RawMaterialData
{
    [HideInInspector]
    public int orderCount = 0;

    public RawMaterial material;
    public List<RawMaterialRecord> records;
    public List<RawMaterialOrder> orders;
    public int quantity; //based on if it is hh, hc, or flavoring, this is a pallet quantity
    public float bom;
    public int rop;
    public float procurementPrice; //per oz or per unit
    public float rmPrice; //per oz or per unit
    public float share; //percent of raw cost of plant
    public int plwg; //percent of overall weight in final product
}
