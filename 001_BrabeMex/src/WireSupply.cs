/*
 * Replenishes wires in a supply box. When a wire end's collider leaves the trigger, that end is
 * marked as out of the box. Once both ends of a wire are out, both are blacklisted so the wire is
 * handled only once, and the next pre-placed wire of the same colour is activated after a
 * one-second delay. Per-colour counters walk through the colour arrays and stop at the last
 * element.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WireSupply : MonoBehaviour
{
    [SerializeField] private GameObject[] blackWires;
    [SerializeField] private GameObject[] redWires;
    [SerializeField] private GameObject[] blueWires;
    [SerializeField] private GameObject[] yellowWires;

    /// <summary>
    /// Created in Start; holds both ends of each wire that has fully left the box.
    /// </summary>
    private List<WireConnection> blacklistConnections;

    /// <summary>
    /// The counters start at 0 and are incremented before use, so the first replacement activated
    /// is element 1 of each array.
    /// </summary>
    private int blackWireCount;
    private int redWireCount;
    private int yellowWireCount;
    private int blueWireCount;

    public int NumBlackListConnections
    {
        // Returns 0 before Start creates the list. After that it grows by two for each wire that
        // leaves, one per end.
        get => blacklistConnections?.Count ?? 0;
    }

    private void Start()
    {
        blacklistConnections = new List<WireConnection>();
    }

    /// <summary>
    /// Only colliders whose parent carries a WireConnection are handled.
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        //Search for WireConnection attached to parent of object leaving the box
        if (other.transform.parent.GetComponent<WireConnection>())
        {
            WireConnection wireConnection = other.transform.parent.GetComponent<WireConnection>();
            // The first end to leave only clears its own flag. When the second end leaves, its
            // sibling is already out, so the wire is processed then.
            if (!blacklistConnections.Contains(wireConnection))
            {
                wireConnection.isInWireSpawnerCollider = false;
                //Double check that the other wire connection isn't also already leaving the spawnbox
                if (!wireConnection.otherWireConnection.isInWireSpawnerCollider)
                {
                    //Blacklist this and other wire connection so that the spawner logic doesn't immediately spawn the placed wire back down
                    blacklistConnections.Add(wireConnection);
                    blacklistConnections.Add(wireConnection.otherWireConnection);
                    // Colours are matched as exact lowercase strings; a wire of any other colour
                    // is still blacklisted but spawns nothing.
                    if (wireConnection.color == "black")
                    {
                        // Stops once the count reaches the last index, so the array's final
                        // element is the last one activated.
                        if (blackWireCount < blackWires.Length - 1)
                        {
                            blackWireCount += 1;
                            SpawnWireCoroutine(blackWires[blackWireCount]);
                            return;
                        }
                    }
                    else if (wireConnection.color == "red")
                    {
                        // Example: with 3 red wires, departures activate redWires[1] and then
                        // redWires[2]; after that the check 2 < 2 fails and nothing more is
                        // activated.
                        if (redWireCount < redWires.Length - 1)
                        {
                            redWireCount += 1;
                            SpawnWireCoroutine(redWires[redWireCount]);
                            return;
                        }
                    }
                    else if (wireConnection.color == "yellow")
                    {
                        if (yellowWireCount < yellowWires.Length - 1)
                        {
                            yellowWireCount += 1;
                            SpawnWireCoroutine(yellowWires[yellowWireCount]);
                            return;
                        }
                    }
                    else if (wireConnection.color == "blue")
                    {
                        if (blueWireCount < blueWires.Length - 1)
                        {
                            blueWireCount += 1;
                            SpawnWireCoroutine(blueWires[blueWireCount]);
                        }
                    }
                }
            }
        }
    }

    private void SpawnWireCoroutine(GameObject wire)
    {
        StartCoroutine(SpawnWire(wire));
    }

    /// <summary>
    /// Waits one second, then activates the wire. Nothing is instantiated here, so the wire must
    /// already exist in the scene.
    /// </summary>
    private IEnumerator SpawnWire(GameObject wire)
    {
        yield return new WaitForSeconds(1f);
        wire.SetActive(true);
    }
}
