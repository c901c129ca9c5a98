/*
 * Spawns AI bot instances from a prefab for the shipments this distribution center sends out on
 * the current simulated date, and routes each bot along a precomputed path to its store. Start
 * caches the sibling components and can launch the spawn coroutine itself. SpawnAIBots launches
 * the same coroutine on demand. The coroutine first collects destination stores and lead times as
 * two parallel lists. It then matches each store's parent against the location's shortest paths,
 * and each match spawns one bot whose waypoints, movement time and lead time it sets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(SLLocation))]
public class AiPrefabPopulator : MonoBehaviour
{
    private SLLocation ThisLocation;
    private DistributionCenter ThisDistributionCenter;

    [SerializeField]
    private GameObject AIPrefab;

    [SerializeField]
    private bool StartAutomatically;

    [SerializeField]
    private List<IceCreamStore> ListOfStoreDestinations = new List<IceCreamStore>();

    [SerializeField]
    private float MinimumShipTime = 1f;

    /// <summary>
    /// Starts as the prefab's component, then is overwritten with the component of each newly
    /// spawned instance.
    /// </summary>
    private SimpleAiPathFollow AiPrefabComponent;

    [SerializeField]
    private TimeControl TimeController;


    private void Start()
    {
        ThisLocation = GetComponent<SLLocation>();
        ThisDistributionCenter = GetComponent<DistributionCenter>();
        AiPrefabComponent = AIPrefab.GetComponent<SimpleAiPathFollow>();
        
        
        
        if (StartAutomatically)
        {
            StartCoroutine(PopulateAndSpawnAI(ThisLocation));
        }
        
    }

    public void SpawnAIBots()
    {
        StartCoroutine(PopulateAndSpawnAI(ThisLocation));
    }

    private float CalculateShipTime(float OrderLeadTime)
    {
        // Seconds of real time per simulated day: secondsToIncrement * 24 * 60 / incrementAmount.
        // For example, 1 second per 60-unit increment gives 1 * 1440 / 60 = 24.
        float distance = TimeController.secondsToIncrement * 24.0f * 60/ TimeController.incrementAmount;

        // The lead time is scaled by that day length and clamped to [MinimumShipTime, 100]. With a
        // 24-second day, a lead time of 2 gives 48, while 5 gives 120, which is cut to 100.
        return Mathf.Clamp(OrderLeadTime * distance, MinimumShipTime,100f);
    }

    IEnumerator PopulateAndSpawnAI(SLLocation Location)
    {
        // When the center is closed, nothing is spawned and the coroutine just yields once.
        if(ThisDistributionCenter.open == true)
        {
            // The destination list is rebuilt on every run, so stores left from an earlier run are
            // dropped.
            ListOfStoreDestinations.Clear();

            var AIBotNumber = 0;

            List<float> LeadTimes = new List<float>();

            foreach (var scoopShipment in ThisDistributionCenter.outboundScoopShipments)
            {
                // DateTime.Compare returns 0 only for an exact match, so the time of day must
                // match as well as the date. Index i of LeadTimes always belongs to index i of
                // ListOfStoreDestinations.
                if (DateTime.Compare(scoopShipment.orderDate, TimeController.GetDate()) == 0)
                {
                    ListOfStoreDestinations.Add(scoopShipment.store);
                    LeadTimes.Add(scoopShipment.orderLeadTime);
                }
            }

            foreach (var retailShipment in ThisDistributionCenter.outboundRetailShipments)
            {
                if (DateTime.Compare(retailShipment.orderDate, TimeController.GetDate()) == 0)
                {

                    ListOfStoreDestinations.Add(retailShipment.store);
                    LeadTimes.Add(retailShipment.orderLeadTime);
                }
            }

            List<Transform> shortestPathTemp = new List<Transform>();

            for (int i = 0; i < ListOfStoreDestinations.Count; i++)
            {
                
                shortestPathTemp.Add(ListOfStoreDestinations[i].transform.parent);

                for (int j = 0; j < Location.ShortestPaths.Count; j++)
                {
                    // Paths are matched by GameObject name against the store's parent, so every
                    // path whose location name matches spawns its own bot.
                    if (Location.ShortestPaths[j].location.transform.name == ListOfStoreDestinations[i].transform.parent.name)
                    {
                        
                        List<Transform> temp = new List<Transform>();

                        // Each bot is parented to this object and numbered in spawn order,
                        // counting across all destinations in this run.
                        GameObject newAIPrefab = Instantiate(AIPrefab, transform);
                        newAIPrefab.name = "AIBot " + AIBotNumber;
                        AIBotNumber++;
                        AiPrefabComponent = newAIPrefab.GetComponent<SimpleAiPathFollow>();

                        for (int k = 0; k < Location.ShortestPaths[j].subRoutes.Count; k++)
                        {
                            temp.Add(Location.ShortestPaths[j].subRoutes[k].location.transform);
                        }

                        // The bot is configured only when its route has at least one waypoint,
                        // because CurrentTarget reads PathPoints[0].
                        if (temp.Count != 0)
                        {

                            AiPrefabComponent.StartingPoint = transform;
                            AiPrefabComponent.PreviousTarget = AiPrefabComponent.StartingPoint;
                            AiPrefabComponent.PathPoints = temp.ToArray();
                            AiPrefabComponent.CurrentTarget = AiPrefabComponent.PathPoints[0];
                            AiPrefabComponent.MovementTime = CalculateShipTime(LeadTimes[i]);
                            // The cast truncates, so a lead time of 2.7 is stored as 2.
                            AiPrefabComponent.leadTime = (int)LeadTimes[i] ;
                            AiPrefabComponent.Started = true;
                        }
                    }
                }
            }
        }

        // All spawning happens before the first yield, so the coroutine does its work in the frame
        // it starts and ends one frame later.
        yield return null;
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
