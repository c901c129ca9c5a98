/*
 * Sample data holder exposing production, shipping and inventory fields for the table and value UI
 * to display, with its dates set relative to the machine clock.
 */
using UnityEngine;
using System;

public class SLTestObject : MonoBehaviour
{ 
    public float productionCapacity;
    public DateTime orderReceived;
    public float orderQuantity;
    public DateTime shipDate;
    public DateTime etaOrder;
    public int cumulativeOrders;
    public float completionRate;
    public float fillRate;
    public float shipmentCapacity;
    public DateTime arrivalDate;
    public float shipmentQuantity;
    public DateTime etaPickup;
    public DateTime actualPickup;
    public DateTime etaDelivery;
    public DateTime actualDelivery;
    public float transitQuantity;
    public float totalCapacity;
    public int inventoryPosition;
    public float pipelineInventory;
    public int reorderPoint;
    public float reorderQuantity;
    public float quantityInStock;
    public DateTime lastOrderDate;
    public float productionWork;
    public DateTime completionDate;
    public DateTime etaCompletion;
    public float etaQuantity;

    /// <summary>
    /// Dates are offsets from DateTime.Now taken when the object awakes, so the displayed dates
    /// change between runs. For example, lastOrderDate is one month before load and completionDate
    /// six months after.
    /// </summary>
    private void Awake()
    {
        orderReceived = DateTime.Now;
        shipDate = DateTime.Now.AddYears(1);
        etaOrder = DateTime.Now.AddMonths(1);
        arrivalDate = DateTime.Now.AddDays(15);
        etaPickup = DateTime.Now.AddDays(21);
        actualPickup = DateTime.Now.AddDays(23);
        etaDelivery = DateTime.Now.AddDays(24);
        actualDelivery = DateTime.Now.AddDays(28);
        lastOrderDate = DateTime.Now.AddMonths(-1);
        completionDate = DateTime.Now.AddMonths(6);
        etaCompletion = DateTime.Now.AddMonths(3);
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
