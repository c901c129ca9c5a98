using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A place on the supply-chain map (supplier, port, plant, distribution centre, market). Neighbors
/// are the direct routes set in the scene; ShortestPathFinder fills ShortestPaths with one route to
/// every location. WaterPaths are the sea lanes between ports, set in the scene.
/// </summary>
public class SLLocation : MonoBehaviour
{
    public List<SLRoute> Neighbors = new List<SLRoute>();
    public List<SLRoute> ShortestPaths = new List<SLRoute>();
    public List<SLRoute> WaterPaths = new List<SLRoute>();
}
