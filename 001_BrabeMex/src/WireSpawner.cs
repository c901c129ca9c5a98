/*
 * Holds inspector references to four colour sets of wire objects and a box collider, and defines
 * no behaviour of its own.
 */
using UnityEngine;

public class WireSpawner : MonoBehaviour
{
    [SerializeField] private GameObject[] blackWires;
    [SerializeField] private GameObject[] redWires;
    [SerializeField] private GameObject[] blueWires;
    [SerializeField] private GameObject[] yellowWires;
    [SerializeField] private Collider box;
}
