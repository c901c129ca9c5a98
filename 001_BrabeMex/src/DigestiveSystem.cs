/*
 * Declares inspector references for organs, waypoints, energy prefabs and an energy bar, along
 * with a food list and a path index, but defines no behaviour.
 */
using UnityEngine;
using System.Collections.Generic;

public class DigestiveSystem : MonoBehaviour
{
    [SerializeField] private List<GameObject> organs;
    [SerializeField] private List<Transform> path;
    [SerializeField] private GameObject energyParticleL;
    [SerializeField] private GameObject energyParticleR;
    [SerializeField] private EnergyBar energyBar;
    private List<FoodSource> foodSourcesCurrentlyInSystem;
    private int currentPathIndex;
}
