using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AiSupplierPopulator : MonoBehaviour
{

    //Private fields to hold internal information about the location this script is attached to
    private SLLocation ThisLocation;


    private List<SLLocation> ListOfDestinations = new();

    public LocationType locationType;
    public TransportType transportType;
    public CarrierData carrier;
    public bool domestic;
    public Transform spawnPoint;

    private GameObject AIPrefab;

    public GameObject TruckPrefab, TrainPrefab, ShipPrefab, PlanePrefab;

    [SerializeField] private float MinimumShipTime = 1f;

    [SerializeField] bool StartAutomatically;

    private SimpleAiPathFollow AiPrefabComponent;

    public ManufacturingPlant plant;
    [SerializeField] private List<RawMaterial> rawMaterials;
    [SerializeField] private List<RawMaterialSupplier> associatedSuppliers;

    [SerializeField] private TimeControl TimeController;


    // Start is called before the first frame update
    void Start()
    {
        ThisLocation = GetComponent<SLLocation>();

        AIPrefab = TruckPrefab;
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
        // Nothing spawns unless at least one associated supplier is selected.
        bool associatedSupplierSelected = false;
        for (int i = 0; i < associatedSuppliers.Count; i++)
        {
            if (associatedSuppliers[i].selected)
            {
                associatedSupplierSelected = true;
            }
        }
        if (associatedSupplierSelected)
        {
            // Production plants always continue; other locations continue only when their
            // transport type matches the carrier's selected type.
            if(locationType == LocationType.ProductionPlant || transportType == carrier.selectedIntData.type) {
                //Need to clear the list before adding new elements
                ListOfDestinations.Clear();
                int NumberofAIBots = 0;
                List<float> OrderLeadTimes = new();
                List<GameObject> DestinationPrefabs = new();

                foreach (RawMaterial material in rawMaterials)
                {
                    RawMaterialData data = plant.GetRMData(material);
                    TransitSegment destination = null;
                    // The segment depends on the role. A non-domestic production plant ships the
                    // foreign segment and an exit port the international one. Every other case,
                    // including a domestic plant, ships the domestic segment.
                    if (locationType == LocationType.ProductionPlant && !domestic)
                    {
                        // An order qualifies only when its segment departs from this location on
                        // exactly the current simulated date. Find keeps the first match per
                        // material.
                        RawMaterialOrder order = data.orders.Find(x => x.foreignSegment.departLocation == ThisLocation && x.foreignSegment.departureDate.dateTime.CompareTo(TimeController.GetDate()) == 0);
                        if (order != null)
                        {
                            destination = order.foreignSegment;
                        }
                    }
                    else if (locationType == LocationType.ExitPort)
                    {
                        RawMaterialOrder order = data.orders.Find(x => x.internationalSegment.departLocation == ThisLocation && x.internationalSegment.departureDate.dateTime.CompareTo(TimeController.GetDate()) == 0);
                        if (order != null)
                        {
                            destination = order.internationalSegment;
                        }
                    }
                    else
                    {
                        RawMaterialOrder order = data.orders.Find(x => x.domesticSegment.departLocation == ThisLocation && x.domesticSegment.departureDate.dateTime.CompareTo(TimeController.GetDate()) == 0);
                        if (order != null)
                        {
                            destination = order.domesticSegment;
                        }
                    }

                    if (destination != null)
                    {
                        ListOfDestinations.Add(destination.arrivalLocation);
                        // Added alongside the destination so that OrderLeadTimes[i] belongs to
                        // ListOfDestinations[i].
                        OrderLeadTimes.Add(destination.leadTime);
                        // Any transport type other than Road, Rail or Sea gets the plane prefab.
                        // The chosen prefab is stored per destination for the spawn loop below.
                        if (destination.type == TransportType.Road)
                        {
                            AIPrefab = TruckPrefab;
                        }
                        else if (destination.type == TransportType.Rail)
                        {
                            AIPrefab = TrainPrefab;
                        }
                        else if (destination.type == TransportType.Sea)
                        {
                            AIPrefab = ShipPrefab;
                        }
                        else
                        {
                            AIPrefab = PlanePrefab;
                        }
                        DestinationPrefabs.Add(AIPrefab);
                    }
                }


                List<Transform> TestShortestPoints;
                TestShortestPoints = new();
                for (int i = 0; i < ListOfDestinations.Count; i++)
                {
                    TestShortestPoints.Add(ListOfDestinations[i].transform);
                    AIPrefab = DestinationPrefabs[i];
                    List<SLRoute> pathsToConsider = Location.ShortestPaths;
                    // Ships follow WaterPaths instead of ShortestPaths.
                    if (AIPrefab == ShipPrefab)
                    {
                        pathsToConsider = Location.WaterPaths;
                    }
                    for (int j = 0; j < pathsToConsider.Count; j++)
                    {
                        // Routes match by GameObject name, so every route ending at an object with
                        // the destination's name spawns its own bot.
                        if (pathsToConsider[j].location.transform.name == ListOfDestinations[i].transform.name)
                        {
                            List<Transform> TestSubRoute = new();
                            // The bot is created even when the route has no sub-routes; it then
                            // keeps the prefab's own settings.
                            GameObject tempObject = Instantiate(AIPrefab, transform);
                            tempObject.name = "AIBot " + NumberofAIBots;
                            NumberofAIBots++;
                            AiPrefabComponent = tempObject.GetComponent<SimpleAiPathFollow>();
                            //Have to first convert the [SerializeField]'ed Array to a List then back to an Array, because although Arrays have a built in ToList() you cannot use the .Add() function on an Array - I know this is not efficient code by any means
                            for (int k = 0; k < pathsToConsider[j].subRoutes.Count; k++)
                            {
                                TestSubRoute.Add(pathsToConsider[j].subRoutes[k].location.transform);
                            }

                            if (TestSubRoute.Count != 0)
                            {
                                // Bots start from spawnPoint rather than this object's position,
                                // although they are parented to this object.
                                AiPrefabComponent.StartingPoint = spawnPoint;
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
