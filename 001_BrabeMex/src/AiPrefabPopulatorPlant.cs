using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


/// <summary>
/// Needs an SLLocation on the same object; its ShortestPaths supply the routes the spawned bots
/// follow.
/// </summary>
[RequireComponent(typeof(SLLocation))]
public class AiPrefabPopulatorPlant : MonoBehaviour
{
    [SerializeField] private List<DistributionCenter> ListOfPotentialDCDestinations = new();

    private List<DistributionCenter> ListOfDestinations = new();

    //Private fields to hold internal information about the location this script is attached to
    private SLLocation ThisLocation;
    private ManufacturingPlant ThisPlant;


    [SerializeField] private GameObject AIPrefab;

    [SerializeField] private float MinimumShipTime = 1f;

    [SerializeField] bool StartAutomatically = false;

    private SimpleAiPathFollow AiPrefabComponent;

    [SerializeField] private TimeControl TimeController;

    // Start is called before the first frame update
    void Start()
    {
        ThisLocation = GetComponent<SLLocation>();
        ThisPlant = GetComponent<ManufacturingPlant>();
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

    /// <summary>
    /// Converts a lead time to seconds of bot travel. Example: secondsToIncrement 2 and
    /// incrementAmount 1440 give a ratio of 2, so a lead time of 5 becomes 10 s. The result is
    /// clamped to MinimumShipTime..100.
    /// </summary>
    private float CalculateShipTime(float OrderLeadTime)
    {
        float realTimeRatio = TimeController.secondsToIncrement * 24 * 60 / (float)TimeController.incrementAmount;
        return Mathf.Clamp((OrderLeadTime * realTimeRatio), MinimumShipTime, 100);
    }

    /// <summary>
    /// Thought this would be awesome to create and populate the Prefab objects needed to deliver from this location. Most of these will probably be trucks but a lot of locations will have some other means of transport of finished products (e.g. train tracks, ports, and airports)
    /// </summary>
    /// <param name="Location">To setup an Ai prefab to go from this location to another, we will require information from both locations.</param>
    /// <returns></returns>
    private IEnumerator PopulateAndSpawnAI(SLLocation Location)
    {
        //Need to clear the list before adding new elements
        ListOfDestinations.Clear();
        int NumberofAIBots = 0;
        List<float> OrderLeadTimes = new();
        // Only open centres get a bot, and only when an inbound shipment's orderDate equals the
        // current simulated date exactly. Find takes the first such shipment, so each centre adds
        // at most one lead time.
        foreach (DistributionCenter potentialDCDestination in ListOfPotentialDCDestinations)
        {
            if (potentialDCDestination.open)
            {
                InboundShipmentRecord orderWithLatestSendDate = potentialDCDestination.inboundShipments.Find(x => (DateTime)x.orderDate == TimeController.GetDate());


                if (orderWithLatestSendDate != null)
                {
                    ListOfDestinations.Add(potentialDCDestination);
                    // OrderLeadTimes stays index-aligned with ListOfDestinations, which the spawn
                    // loop relies on when it reads OrderLeadTimes[i].
                    OrderLeadTimes.Add(orderWithLatestSendDate.orderLeadTime);
                }
            }
        }

        List<Transform> TestShortestPoints;
        TestShortestPoints = new();
        for (int i = 0; i < ListOfDestinations.Count; i++)
        {
            TestShortestPoints.Add(ListOfDestinations[i].transform);

            for (int j = 0; j < Location.ShortestPaths.Count; j++)
            {
                // Routes match by GameObject name, so every route ending at an object with the
                // destination's name spawns its own bot.
                if (Location.ShortestPaths[j].location.transform.name == ListOfDestinations[i].transform.name)
                {
                    List<Transform> TestSubRoute = new();
                    // The bot is created even when the route has no sub-routes; it then keeps the
                    // prefab's own settings.
                    GameObject tempObject = Instantiate(AIPrefab, transform);
                    tempObject.name = "AIBot " + NumberofAIBots;
                    NumberofAIBots++;
                    AiPrefabComponent = tempObject.GetComponent<SimpleAiPathFollow>();
                    //Have to first convert the [SerializeField]'ed Array to a List then back to an Array, because although Arrays have a built in ToList() you cannot use the .Add() function on an Array - I know this is not efficient code by any means
                    for (int k = 0; k < Location.ShortestPaths[j].subRoutes.Count; k++)
                    {
                        TestSubRoute.Add(Location.ShortestPaths[j].subRoutes[k].location.transform);
                    }

                    if (TestSubRoute.Count != 0)
                    {
                        AiPrefabComponent.StartingPoint = transform;
                        AiPrefabComponent.PreviousTarget = AiPrefabComponent.StartingPoint;
                        AiPrefabComponent.PathPoints = TestSubRoute.ToArray();
                        AiPrefabComponent.CurrentTarget = AiPrefabComponent.PathPoints[0];
                        AiPrefabComponent.MovementTime = CalculateShipTime(OrderLeadTimes[i]);
                        // Truncated toward zero, so 2.9 becomes 2.
                        AiPrefabComponent.leadTime = (int)OrderLeadTimes[i];
                        AiPrefabComponent.Started = true;
                    }
                }
            }
        }

        // All spawning finishes before this single yield, so it completes inside the
        // StartCoroutine call.
        yield return null;
    }

    // Update is called once per frame
    void Update()
    {

    }
}
