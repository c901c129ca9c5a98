/*
 * Counts trucks waiting in detention at the plant and at a list of distribution centers, and
 * drives the two detention cost calculators. Awake hands those calculators the TimeControl and the
 * plant before any UpdateStats call.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;
using UnityEngine.Events;

public class DetentionKPI : AbstractKPI
{
    public TimeControl time;
    public ManufacturingPlant plant;
    public int trucksDC;
    public List<DistributionCenter> aggregatedDCs;
    public DCDetentionCosts dcDetentionCosts;
    public int trucksRM;
    public RMDetentionCosts rmDetentionCosts;
    public UnityEvent updateEvent;

    void Awake() {
        dcDetentionCosts.Initialize(time);
        rmDetentionCosts.Initialize(time, plant);
    }
    
    // Update is called once per frame
    void Update()
    {
        
    }
    #region UpdateKpi 
    public override void UpdateStats(bool forceUpdate)
    {
        // Truck counts refresh on every call; each cost calculator updates only when its own
        // period is due or forceUpdate is set.
        trucksDC = GetTotalTrucks();
        trucksRM = plant.detentionQueue.Count;
        if (time.ShouldUpdate(time.GetDate(), dcDetentionCosts.timePeriod) || forceUpdate)
        {
            dcDetentionCosts.UpdateStats();
        }
        if (time.ShouldUpdate(time.GetDate(), rmDetentionCosts.timePeriod) || forceUpdate)
        {
            rmDetentionCosts.UpdateStats();
        }
        if (updateEvent != null)
        {
            updateEvent.Invoke();
        }
    }

    public int GetTotalTrucks()
    {
        int totalTrucks = 0;
        for (int i = 0; i < aggregatedDCs.Count; i++)
        {
            // Adds up the queue entries of each listed center; an empty list gives 0.
            totalTrucks += aggregatedDCs[i].detentionQueue.Count;
        }
        return totalTrucks;
    }
    #endregion

}
