/*
 * Lays out five places on the ground plane and links them both ways. ShortestPathFinder first
 * works out neighbour distances and then fills each SLLocation's ShortestPaths with a route to
 * every node, itself included. Each route carries a total distance and the ordered legs to follow.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Program.Tests.GSimHelpers
{
    // The map's routes: ShortestPathFinder turns each location's direct neighbours into a shortest
    // route to every other location, with the legs to take.
    public class ShortestPathTests : EngineRun
    {
        [Fact]
        public void TheShortestRouteTakesTheChainOfLegsOverTheLongDetour()
        {
            // A square of sides 10 walked A-B-C-D, and a detour A-E-D of about 41.
            var a = Place("A", 0, 0);
            var b = Place("B", 0, 10);
            var c = Place("C", 10, 10);
            var d = Place("D", 10, 0);
            // E sits far below the square. A to E and E to D are each √(5² + 20²) ≈ 20.6, so the
            // detour totals about 41.2 against 30 around the square.
            var e = Place("E", 5, -20);
            Connect(a, b);
            Connect(b, c);
            Connect(c, d);
            Connect(a, e);
            Connect(e, d);
            var finder = new GameObject("Paths").AddComponent<ShortestPathFinder>();
            finder.nodes = new List<SLLocation> { a, b, c, d, e };

            // Neighbour distances have to be worked out before the search, which needs them. The
            // expected 30 shows they come from the places' positions.
            finder.InitializeNeighborDistances();
            finder.FindShortestPaths();

            SLRoute aToD = a.ShortestPaths.Single(x => x.location == d);
            Assert.Equal(30, aToD.travelDistance, 3);
            // The legs list the places after the start, ending at the destination, so A itself is
            // not included.
            Assert.Equal(new[] { b, c, d }, aToD.subRoutes.Select(x => x.location));
            SLRoute cToA = c.ShortestPaths.Single(x => x.location == a);
            Assert.Equal(new[] { b, a }, cToA.subRoutes.Select(x => x.location));
            Assert.Equal(0, a.ShortestPaths.Single(x => x.location == a).travelDistance);
            // One route for each of the five nodes, with the route from A to itself at distance 0.
            Assert.Equal(5, a.ShortestPaths.Count);
        }

        private static SLLocation Place(string name, float x, float z)
        {
            var go = new GameObject(name);
            go.transform.position = new Vector3(x, 0, z);
            return go.AddComponent<SLLocation>();
        }

        private static void Connect(SLLocation from, SLLocation to)
        {
            // Adds the link in both directions so routes can be found either way.
            from.Neighbors.Add(new SLRoute(to, true, 0));
            to.Neighbors.Add(new SLRoute(from, true, 0));
        }
    }
}
