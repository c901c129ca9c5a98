/*
 * Keeps one networked instance of each extinguisher type and of the phone, and can replace any of
 * them with a fresh copy where it started. Start registers each prefab with Photon's prefab pool
 * under a name, records the starting pose of the scene-placed instances and wires each respawn
 * button to its method. Each respawn releases hands, destroys the old object over the network and
 * instantiates a replacement by its registered name at the recorded pose. It then updates the
 * cached reference, enables grabbing or the call button and notifies the tutorial if one is
 * assigned.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;

public class FireExtinguisherStation : MonoBehaviour
{
    public delegate void ExtinguisherRespawnedDelegate();
    /// <summary>
    /// Raised only by RespawnDryPowder, after the new instance is cached and before grabbing is
    /// enabled on it.
    /// </summary>
    public ExtinguisherRespawnedDelegate OnDryPowderExtinguisherRespawned;

    [SerializeField] FireExtinguisherTutorial tutorial;

    [Header("Prefabs")]
    [SerializeField] GameObject dryPowderExtinguisherPrefab;
    [SerializeField] GameObject waterExtinguisherPrefab;
    [SerializeField] GameObject c02ExtinguisherPrefab;
    [SerializeField] GameObject foamExtinguisherPrefab;
    [SerializeField] GameObject phonePrefab;

    [Header("Respawn Buttons")]
    [SerializeField] Button dryPowderRespawnButton;
    [SerializeField] Button waterRespawnButton;
    [SerializeField] Button c02RespawnButton;
    [SerializeField] Button foamRespawnButton;
    [SerializeField] Button phoneRespawnButton;

    /// <summary>
    /// These point at the live instances; each respawn overwrites its field, which is why Start
    /// reads their starting pose before any respawn can run.
    /// </summary>
    [SerializeField] FireExtinguisher cachedDryPowderExtinguisher;
    [SerializeField] FireExtinguisher cachedWaterExtinguisher;
    [SerializeField] FireExtinguisher cachedC02Extinguisher;
    [SerializeField] FireExtinguisher cachedFoamExtinguisher;
    [SerializeField] FSPhone cachedPhone;

    public FSPhone CachedPhone
    {
        get
        {
            return cachedPhone;
        }
    }

    //These are initial spawn positions for all the objects
    Vector3 dryPowderSpawnPosition;
    /// <summary>
    /// Captured once in Start and never updated, so every respawn returns an object to where it sat
    /// when the scene began.
    /// </summary>
    Vector3 waterSpawnPosition;
    Vector3 c02SpawnPosition;
    Vector3 foamSpawnPosition;
    Vector3 phoneSpawnPosition;
    Quaternion dryPowderSpawnRotation;
    Quaternion waterSpawnRotation;
    Quaternion c02SpawnRotation;
    Quaternion foamSpawnRotation;
    Quaternion phoneSpawnRotation;

    private void Start()
    {
        // Each name registered here must match the one its respawn method passes to
        // PhotonNetwork.Instantiate, or the prefab is not found.
        PhotonNetwork.PrefabPool.RegisterPrefab("DryPowder", dryPowderExtinguisherPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("Water", waterExtinguisherPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("C02", c02ExtinguisherPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("Foam", foamExtinguisherPrefab);
        PhotonNetwork.PrefabPool.RegisterPrefab("Phone", phonePrefab);

        //Set Default Positions
        dryPowderSpawnPosition = cachedDryPowderExtinguisher.transform.position;
        waterSpawnPosition = cachedWaterExtinguisher.transform.position;
        c02SpawnPosition = cachedC02Extinguisher.transform.position;
        foamSpawnPosition = cachedFoamExtinguisher.transform.position;
        phoneSpawnPosition = cachedPhone.transform.position;

        dryPowderSpawnRotation = cachedDryPowderExtinguisher.transform.rotation;
        waterSpawnRotation = cachedWaterExtinguisher.transform.rotation;
        c02SpawnRotation = cachedC02Extinguisher.transform.rotation;
        foamSpawnRotation = cachedFoamExtinguisher.transform.rotation;
        phoneSpawnRotation = cachedPhone.transform.rotation;

        // The buttons call the same private methods that RespawnAllTools uses.
        dryPowderRespawnButton.onClick.AddListener(RespawnDryPowder);
        waterRespawnButton.onClick.AddListener(RespawnWater);
        c02RespawnButton.onClick.AddListener(RespawnC02);
        foamRespawnButton.onClick.AddListener(RespawnFoam);
        phoneRespawnButton.onClick.AddListener(RespawnPhone);
    }

    /// <summary>
    /// Respawns each tool in turn; any tool whose cached reference is null or already destroyed is
    /// left as it is.
    /// </summary>
    public void RespawnAllTools()
    {
        RespawnDryPowder();
        RespawnC02();
        RespawnFoam();
        RespawnWater();
        RespawnPhone();
    }

    void RespawnDryPowder()
    {
        // Unity's implicit bool is also false for a destroyed object, and in that case nothing is
        // spawned.
        if(cachedDryPowderExtinguisher)
        {
            // Hands are released first so nothing is still holding the object when the network
            // destroy removes it.
            cachedDryPowderExtinguisher.ForceRelease();

            PhotonNetwork.Destroy(cachedDryPowderExtinguisher.gameObject);
            // The spawned prefab must carry a FireExtinguisher; the result replaces the cached
            // reference that later respawns use.
            cachedDryPowderExtinguisher = PhotonNetwork.Instantiate("DryPowder", dryPowderSpawnPosition, dryPowderSpawnRotation).GetComponent<FireExtinguisher>();

            OnDryPowderExtinguisherRespawned?.Invoke();

            // Sets the hand type to both and enables the pin so the new copy can be picked up.
            cachedDryPowderExtinguisher.EnablePinAndExtinguisherGrabbing();

            // The tutorial is optional; when one is assigned it receives the new instance so it
            // can track the replacement.
            if (tutorial)
            {
                tutorial.OnExtinguisherRespawned(cachedDryPowderExtinguisher);
            }
        }

    }

    void RespawnWater()
    {
        if (cachedWaterExtinguisher)
        {
            cachedWaterExtinguisher.ForceRelease();

            PhotonNetwork.Destroy(cachedWaterExtinguisher.gameObject);
            cachedWaterExtinguisher = PhotonNetwork.Instantiate("Water", waterSpawnPosition, waterSpawnRotation).GetComponent<FireExtinguisher>();

            cachedWaterExtinguisher.EnablePinAndExtinguisherGrabbing();

            if (tutorial)
            {
                tutorial.OnExtinguisherRespawned(cachedWaterExtinguisher);
            }
        }
    }

    void RespawnC02()
    {
        if (cachedC02Extinguisher)
        {
            cachedC02Extinguisher.ForceRelease();

            PhotonNetwork.Destroy(cachedC02Extinguisher.gameObject);
            cachedC02Extinguisher = PhotonNetwork.Instantiate("C02", c02SpawnPosition, c02SpawnRotation).GetComponent<FireExtinguisher>();

            cachedC02Extinguisher.EnablePinAndExtinguisherGrabbing();

            if (tutorial)
            {
                tutorial.OnExtinguisherRespawned(cachedC02Extinguisher);
            }
        }
    }

    void RespawnFoam()
    {
        if (cachedFoamExtinguisher)
        {
            cachedFoamExtinguisher.ForceRelease();

            PhotonNetwork.Destroy(cachedFoamExtinguisher.gameObject);
            cachedFoamExtinguisher = PhotonNetwork.Instantiate("Foam", foamSpawnPosition, foamSpawnRotation).GetComponent<FireExtinguisher>();

            cachedFoamExtinguisher.EnablePinAndExtinguisherGrabbing();

            if (tutorial)
            {
                tutorial.OnExtinguisherRespawned(cachedFoamExtinguisher);
            }
        }
    }

    void RespawnPhone()
    {
        if (cachedPhone)
        {
            cachedPhone.ForceHandsRelease();

            PhotonNetwork.Destroy(cachedPhone.gameObject);
            cachedPhone = PhotonNetwork.Instantiate("Phone", phoneSpawnPosition, phoneSpawnRotation).GetComponent<FSPhone>();
            // The phone follows the same pattern but activates its call button instead of enabling
            // grabbing.
            cachedPhone.ActivateCallButton();

            if (tutorial)
            {
                tutorial.OnPhoneRespawned(cachedPhone);
            }
        }
    }
}
