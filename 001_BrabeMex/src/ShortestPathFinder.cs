using System.Collections.Generic;
using UnityEngine;
using System;

public class ShortestPathFinder : MonoBehaviour
{
    public List<SLLocation> nodes;

    // Start is called before the first frame update
    void Start()
    {

    }

    /// <summary>
    /// Asks each neighbor route to work out its distance from the node that owns it. This must run
    /// before FindShortestPaths, which reads travelDistance.
    /// </summary>
    public void InitializeNeighborDistances()
    {
        for (int i = 0; i < nodes.Count; i++)
        {
            for (int j = 0; j < nodes[i].Neighbors.Count; j++)
            {
                nodes[i].Neighbors[j].GetDistance(nodes[i]);
            }
        }
    }
    
    //modified version of Djikstra's algorithm which uses travel time between nodes instead of spatial distance and does not design a direct route from a location to itself
    //Based off pseudocode from Wikipedia
    public void FindShortestPaths()
    {
        //we repeat the process for every node
        foreach (SLLocation source_node in nodes)
        {
            //for each node we iterate through all other nodes to compare distance
            foreach (SLLocation comp_node in nodes)
            {
                //the shortest path from a node to itself is nothing
                if (comp_node == source_node)
                    source_node.ShortestPaths.Add(new SLRoute(comp_node, false, 0));
                //and for starters we set the shortest path from a node to any node to infinity.
                else
                    source_node.ShortestPaths.Add(new SLRoute(comp_node, false, Int32.MaxValue));
            }

            //this is basically looking for a minimum and not finding one until it runs out of nodes - a really clunky implementation
            for (int i = 0; i < source_node.ShortestPaths.Count - 1; i++)
            {
                //find the minimum distance from the current node
                SLRoute minDist = minDistance(source_node.ShortestPaths);

                // A null result means every route is finished, so nothing is left to relax.
                if (minDist != null)
                {
                    //we are 'finished' with that node, sort of removing it from being compared again, by indicating that it has been calculated
                    minDist.finished = true;

                    //the conditional finishes (we have gone to each node exactly one time), we look at the neighbors of the the min route (like many DFS algs.)
                    for (int j = 0; j < minDist.location.Neighbors.Count; j++)
                    {
                        SLRoute neighbor = minDist.location.Neighbors[j];
                        // Looks up the source node's own entry for this neighbor's location, which
                        // is the distance being relaxed.
                        SLRoute neighbor_v = source_node.ShortestPaths.Find(x => x.location == neighbor.location);
                        if (neighbor_v != null)
                        {

                            // The MaxValue check stops an unreached route from adding to its
                            // infinite distance and overflowing the sum.
                            if (neighbor_v != null && !neighbor.finished && neighbor.travelDistance != 0d //neighbor is not source node and not finished
                                && minDist.travelDistance != Int32.MaxValue //we have evidence that we have at least started a route from the source node
                                && minDist.travelDistance + neighbor.travelDistance < neighbor_v.travelDistance) //if a shorter path has been found for the neighboring node
                            {
                                neighbor_v.travelDistance = minDist.travelDistance + neighbor.travelDistance; //update the distance for the neighboring node

                                neighbor_v.subRoutes.Clear(); //the route has changed so we take note of all the route waypoints in subroutes (sub_route because .ShorestPaths is a tree structure - each root path has all other paths)
                                // A direct route is itself the waypoint. Otherwise the waypoints
                                // that lead to minDist are copied.
                                if (minDist.directConn)
                                    neighbor_v.subRoutes.Add(minDist); //route we took to get to the neighbor we are starting from (the middle man in sorta)
                                else
                                    neighbor_v.subRoutes.AddRange(minDist.subRoutes); //the route we took to get to the neighbor we are starting from

                                if (neighbor.directConn)
                                    neighbor_v.subRoutes.Add(neighbor); //the middle man between us and the source node (the neighbor)
                                else
                                    neighbor_v.subRoutes.Add(neighbor); //add the neighbor's route back to the neighbor we are starting from

                            }
                        }
                        else
                        {
                            Debug.Log("Source route not found from " + source_node + " to " + neighbor.location);
                        }
                    }
                }
                else
                    continue;
            }
        }
    }

    /// <summary>
    /// Returns the unfinished route with the smallest distance. Because of &lt;=, a tie goes to the
    /// later route. It returns null once every route is finished.
    /// </summary>
    public SLRoute minDistance(List<SLRoute> routes)
    {
        double min = Int32.MaxValue;
        SLRoute minRouteIndex = null;
        for (int i = 0; i < routes.Count; i++)
        {
            if (!routes[i].finished && routes[i].travelDistance <= min)
            {
                min = routes[i].travelDistance;
                minRouteIndex = routes[i];
            }
        }

        return minRouteIndex;
    }
}
