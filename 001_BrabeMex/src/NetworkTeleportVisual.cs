/*
 * On the owning client, the start of a local teleport sends a "network_teleport" telegram to the
 * other clients. Each receiver then runs NetworkTeleportRoutine on its copy of the player. That
 * routine hides the avatar through the LOD component and a layer switch for one second while
 * showing teleportVisual. When the avatar is built, the visual is reparented under it.
 */
using System.Collections;
using TelegramSystem;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Attach a Photon View to every object that has this component, then add it to the "spawnables"
/// folder so that it syncs to other clients.
/// </summary>
public class NetworkTeleportVisual : MonoBehaviourPun, ILazyTelegram
{
    private const int HiddenAvatarLayer = 22;
    private const int VisibleAvatarLayer = 0;

    public GameObject teleportVisual;

    private NetworkPlayer networkPlayer;
    private SkinnedMeshRenderer renderer;

    /// <summary>
    /// Ties the telegram name to this view so incoming messages run NetworkStartTeleport.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("network_teleport", photonView, NetworkStartTeleport);
    }

    private void Awake()
    {
        networkPlayer = GetComponent<NetworkPlayer>();
        networkPlayer.networkAvatarController.onCharacterCreated += OnCharacterBuilt;
    }

    private void OnCharacterBuilt()
    {
        teleportVisual.transform.parent = networkPlayer.networkAvatarController.umaAvatar.transform;
        CacheAvatarRenderer();
    }

    private void Start()
    {
        // Only the owner subscribes, so a client announces only its own teleports.
        if (!photonView.IsMine) { return; }

        LocalPlayerManager.GetInstance.Teleporter.onStartTeleport += OnLocalStartTeleport;
    }

    private void OnLocalStartTeleport()
    {
        // Sent to Others, so the teleporting player never hides their own avatar.
        photonView.SendTelegram("network_teleport", RpcTarget.Others);
    }

    private void OnDestroy()
    {
        // Mirrors Start: only the owner subscribed, so only the owner unsubscribes.
        if (!photonView.IsMine) { return; }

        var manager = LocalPlayerManager.GetInstance;
        if (manager != null && manager.Teleporter != null)
        {
            manager.Teleporter.onStartTeleport -= OnLocalStartTeleport;
        }
    }

    private void NetworkStartTeleport()
    {
        // A second telegram restarts the one-second window, so an earlier routine cannot unhide
        // the avatar partway through.
        StopAllCoroutines();
        StartCoroutine(NetworkTeleportRoutine());
    }

    private IEnumerator NetworkTeleportRoutine()
    {
        // Also called here in case the avatar was built before Awake subscribed to
        // onCharacterCreated.
        CacheAvatarRenderer();
        SetAvatarHidden(true);
        teleportVisual.SetActive(true);
        yield return new WaitForSeconds(1);
        teleportVisual.SetActive(false);
        SetAvatarHidden(false);
    }

    private void CacheAvatarRenderer()
    {
        if (renderer == null)
        {
            renderer = GetComponentInChildren<SkinnedMeshRenderer>();
        }
    }

    private void SetAvatarHidden(bool hidden)
    {
        if (networkPlayer != null && networkPlayer.networkPlayerLOD != null)
        {
            networkPlayer.networkPlayerLOD.SetForceHidden(hidden);
        }

        if (renderer != null)
        {
            // Only the renderer's own object changes layer, not its children.
            renderer.gameObject.layer = hidden ? HiddenAvatarLayer : VisibleAvatarLayer;
        }
    }
}
