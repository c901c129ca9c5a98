/*
 * Spawns, hides and re-shows the local player's networked tablet, toggled by the controller's
 * secondary button or by DesktopToggleTablet. The first toggle instantiates the tablet through
 * Photon, marks it as created here, and sends an InitTablet telegram with AllBuffered so clients
 * run OnSpawnIn with the spawning player. Later toggles alternate between DespawnTablet and
 * RespawnTablet telegrams sent to all clients. These deactivate the same view, or move it in front
 * of the camera and reactivate it. hasTabletBeenSpawned and isTabletActive choose between these
 * paths, and LazyRegister binds the three telegram handlers by method name.
 */
using Autohand;
using Autohand.Demo;
using NaughtyAttributes;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine;

public class HomeVisitTabletSpawner : MonoBehaviourPun, ILazyTelegram
{
    [HideInInspector]
    public HomeVisitTablet spawnedTablet;

    private HVReportingPage spawnedTabletReportingPage;

    [SerializeField] private GameObject spawnTabletPrefab;
    [Header("Effects")]
    [SerializeField] private ParticleSystem poofParticle;
    [SerializeField] private AudioSource spawnAudio;
    [SerializeField] private AudioSource hideAudio;

    private bool cachedXButtonValue;
    private bool hasTabletBeenSpawned;
    private bool isTabletActive;
    [Header("Spawn Safety Settings")]
    [SerializeField] private float spawnDistance = 0.5f;
    [SerializeField] float checkStep = 0.1f;
    [SerializeField] LayerMask collisionMask;

    private Camera cachedCamera;

    private bool IsTabletSearchKeyboardOpen
    {
        get
        {
            // True only while a tablet exists and its reporting page has the keyboard open;
            // DesktopToggleTablet is blocked then.
            if (spawnedTablet && spawnedTabletReportingPage && spawnedTabletReportingPage.IsKeyboardOpen)
            {
                return true;
            }

            return false;
        }
    }

    private void Start()
    {
        cachedCamera = Camera.main;

        // The key Tablet must match the name SpawnTablet passes to PhotonNetwork.Instantiate.
        PhotonNetwork.PrefabPool.RegisterPrefab("Tablet", spawnTabletPrefab);
    }

    private void FixedUpdate()
    {
        // Checks the non-teleport hand every physics step; the null-conditional makes the
        // comparison false when there is no hand, so nothing runs.
        if (LocalPlayerManager.GetInstance.NonTeleportHand?.ControllerLink.Devices().Count > 0)
        {
            LocalPlayerManager.GetInstance.NonTeleportHand.ControllerLink.Devices()[0].TryGetFeatureValue(XRHandControllerLink.GetCommonButton(CommonButton.secondaryButton), out bool xButtonValue);

            // Acts only on the press edge, where the value differs from the previous step, so
            // holding the button toggles the tablet once.
            if (xButtonValue && xButtonValue != cachedXButtonValue && !isTabletActive)
            {
                if (!hasTabletBeenSpawned)
                {
                    SpawnTablet();
                }
                else
                {
                    RespawnTabletNetworked();
                }
            }
            else if (xButtonValue && xButtonValue != cachedXButtonValue && isTabletActive)
            {
                DespawnTabletNetworked();
            }

            // Cached on every step, releases included, so the next press is seen as a new edge.
            cachedXButtonValue = xButtonValue;
        }
    }

    public void DesktopToggleTablet()
    {
        if (IsTabletSearchKeyboardOpen)
        {
            return;
        }

        if (isTabletActive)
        {
            DespawnTabletNetworked();

            return;
        }

        if (hasTabletBeenSpawned)
        {
            RespawnTabletNetworked();
        }
        else
        {
            SpawnTablet();
        }
    }

    [Button]
    private void SpawnTablet()
    {
        spawnAudio.Stop();
        hideAudio.Stop();

        // One unit ahead of the camera along its forward vector, with the rotation's forward axis
        // pointing back at the camera.
        Vector3 spawnSpot = cachedCamera.transform.position + cachedCamera.transform.forward;
        Quaternion spawnRotation = Quaternion.LookRotation(cachedCamera.transform.position - spawnSpot);

        poofParticle.transform.position = spawnSpot;
        poofParticle.Play();

        spawnAudio.Play();

        Debug.LogError("hit spawn");

        GameObject tabletObject = PhotonNetwork.Instantiate("Tablet", spawnSpot, spawnRotation);
        spawnedTablet = tabletObject.GetComponent<HomeVisitTablet>();
        // AmCreator is set only on this client's instance, which is what makes
        // HandleEventNetworked queue events on it.
        spawnedTablet.AmCreator = true;
        InitTabletNetworked(spawnedTablet.gameObject.GetPhotonView().ViewID, PhotonNetwork.LocalPlayer);

        // The cast expects the page with ID reporting_page to be an HVReportingPage; the keyboard
        // check reads this reference.
        spawnedTabletReportingPage = (HVReportingPage)spawnedTablet.GetPagebyID("reporting_page");

        isTabletActive = true;
        hasTabletBeenSpawned = true;
    }

    private void DespawnTabletNetworked()
    {
        spawnAudio.Stop();
        hideAudio.Stop();
        hideAudio.Play();

        // Cleared before the telegram goes out, so the next toggle takes the respawn path at once.
        isTabletActive = false;

        photonView.SendTelegram(nameof(DespawnTablet), RpcTarget.All, spawnedTablet.photonView.ViewID);
    }

    private void DespawnTablet(int tabletPhotonView)
    {
        GameObject handheldDisplay = PhotonView.Find(tabletPhotonView).gameObject;

        // Hands holding the tablet are released before it is deactivated on each client.
        handheldDisplay.GetComponent<Grabbable>().ForceHandsRelease();

        handheldDisplay.SetActive(false);
    }

    private void RespawnTabletNetworked()
    {
        spawnAudio.Stop();
        hideAudio.Stop();

        // Compute desired position
        Vector3 spawnSpot = cachedCamera.transform.position + cachedCamera.transform.forward;
        Quaternion spawnRotation = Quaternion.LookRotation(cachedCamera.transform.position - spawnSpot);

        poofParticle.transform.position = spawnSpot;

        poofParticle.Play();

        spawnAudio.Play();

        isTabletActive = true;

        // The view ID and eight floats for position and rotation are sent in the order
        // RespawnTablet takes them and LazyRegister registers them.
        photonView.SendTelegram(nameof(RespawnTablet), RpcTarget.All, spawnedTablet.photonView.ViewID, spawnSpot.x, spawnSpot.y, spawnSpot.z, spawnRotation.x, spawnRotation.y, spawnRotation.z, spawnRotation.w);
    }

    private void RespawnTablet(int tabletPhotonView, float posX, float posY, float posZ, float rotX, float rotY, float rotZ, float rotW)
    {
        // Looked up by view ID on each receiving client, so every copy of the same tablet is moved
        // and shown.
        GameObject handheldDisplay = PhotonView.Find(tabletPhotonView).gameObject;

        Vector3 spawnSpot = new Vector3(posX, posY, posZ);
        Quaternion spawnRotation = new Quaternion(rotX, rotY, rotZ, rotW);

        handheldDisplay.transform.SetPositionAndRotation(spawnSpot, spawnRotation);

        handheldDisplay.SetActive(true);
    }

    private void InitTabletNetworked(int tabletViewID, Player playerWhoSpawned)
    {
        // The Player is sent along so each client's OnSpawnIn can tell the creator from others.
        photonView.SendTelegram(nameof(InitTablet), RpcTarget.AllBuffered, tabletViewID, playerWhoSpawned);
    }

    private void InitTablet(int tabletViewID, Player playerWhoSpawned)
    {
        PhotonView tablet = PhotonView.Find(tabletViewID);
        HomeVisitTablet hvTablet = tablet.GetComponent<HomeVisitTablet>();
        hvTablet.OnSpawnIn(playerWhoSpawned);
    }

    public void LazyRegister()
    {
        // The nameof keys match the SendTelegram calls above, and each generic type list must
        // follow the argument order those calls send.
        Telegram.Register<int, Player>(nameof(InitTablet), photonView, InitTablet);
        Telegram.Register<int, float, float, float, float, float, float, float>(nameof(RespawnTablet), photonView, RespawnTablet);
        Telegram.Register<int>(nameof(DespawnTablet), photonView, DespawnTablet);
    }
}
