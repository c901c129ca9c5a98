/*
 * Moves the local player between two location roots, the lab and the house, by running one shared
 * coroutine from either public entry point. The destination root is switched on first, and the
 * departure root is switched off only two seconds later, so both scenes exist during the teleport.
 */
using System.Collections;
using UnityEngine;

public class BelveTraTravel : MonoBehaviour
{
    [Header("Parent Objs")]
    [SerializeField] private GameObject labObject;
    [SerializeField] private GameObject houseObject;

    [Header("Spawn Points")]
    [SerializeField] private Transform houseSpawn;
    [SerializeField] private Transform labSpawn;

    [Header("Skyboxes")]
    [SerializeField] private Material labSkybox;
    [SerializeField] private Material houseSkybox;

    [Header("Audio")]
    [SerializeField] private AudioSource travelSound;

    public void TravelToHouse() {
        StartCoroutine(TravelCoroutine(labObject, houseObject, houseSpawn, houseSkybox));
    }

    public void TravelToLab() {
        StartCoroutine(TravelCoroutine(houseObject, labObject, labSpawn, labSkybox));
    }

    /// <summary>
    /// Nothing blocks a second call while this runs, so overlapping trips run as parallel
    /// coroutines.
    /// </summary>
    private IEnumerator TravelCoroutine(GameObject currentLocation, GameObject destinationObject, Transform destinationSpawn, Material skybox) {
        destinationObject.SetActive(true);
        yield return new WaitForSeconds(1);

        RenderSettings.skybox = skybox;

        LocalPlayerManager.GetInstance.Teleporter.InternalTeleport(destinationSpawn.position, true, destinationSpawn.rotation);
        travelSound.Play();
        yield return new WaitForSeconds(1);

        currentLocation.SetActive(false);
    }
}
