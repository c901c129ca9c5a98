/*
 * Changes scene objects once at startup to match the offline settings. Each pair of arrays is
 * applied only when its matching connection setting is off.
 */
using UnityEngine;
using BrabeMex.Startup;
using BrabeMex.Systems;

/// <summary>
/// Turns on/off certain elements for times when Labs can't connect to Nexus/Photon.
/// </summary>
public class OfflineLabsDisabler : MonoBehaviour
{
    public GameObject[] disableIfNoPhoton;
    public GameObject[] enableIfNoPhoton;
    public GameObject[] disableIfNoNexus;
    public GameObject[] enableIfNoNexus;

    /// <summary>
    /// Runs once, in Awake. When a setting allows connecting, its arrays are left exactly as the
    /// scene set them up.
    /// </summary>
    void Awake()
    {
        if (!VXRLOfflineLabsSettings.ShouldConnectToPhoton)
        {
            foreach (GameObject go in disableIfNoPhoton)
            {
                go.SetActive(false);
            }
            foreach (GameObject go in enableIfNoPhoton)
            {
                go.SetActive(true);
            }
        }

        if (!VXRLOfflineLabsSettings.ShouldConnectToInternet)
        {
            foreach (GameObject go in disableIfNoNexus)
            {
                go.SetActive(false);
            }
            foreach (GameObject go in enableIfNoNexus)
            {
                go.SetActive(true);
            }
        }
    }
}
