/*
 * Flips the active state of each listed GameObject, raises onToggle, and then blocks further
 * toggles for toggleDelay seconds. Locally this happens directly. When networked, the flip is sent
 * as a buffered telegram through the PhotonView and applied on every client by the handler
 * registered in LazyRegister.
 */
using System.Collections;
using System.Collections.Generic;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;

public class ToggleGameobject : MonoBehaviour, ILazyTelegram
{
    public List<GameObject> objectsToToggle;
    public float toggleDelay = 1f;

    [SerializeField]
    private bool isNetworked;

    [ShowIf(nameof(isNetworked))]
    [SerializeField]
    private PhotonView photonView;

    public UnityEvent onToggle;

    [ReadOnly]
    [SerializeField]
    private bool canToggle = true;

    private WaitForSeconds waitSeconds;

    public void LazyRegister()
    {
        if (isNetworked)
        {
            Telegram.Register("ToggleGameObject_ToggleObjects", photonView, ApplyNetworkToggle);
        }

    }

    private void Awake()
    {
        // The wait object is built once here, so changing toggleDelay after Awake has no effect.
        waitSeconds = new WaitForSeconds(toggleDelay);
    }

    public void ToggleObjectsOnNetwork()
    {
        // With AllBuffered, players who join later also receive every toggle sent so far.
        // The cooldown is applied before sending, so every received toggle is applied.
        if (!canToggle)
        {
            return;
        }
        photonView.SendTelegram("ToggleGameObject_ToggleObjects", RpcTarget.AllBuffered);
    }

    private void ApplyNetworkToggle()
    {
        foreach (var item in objectsToToggle)
        {
            // Each object is inverted rather than set, so two toggles return it to its starting
            // state.
            item.SetActive(!item.activeSelf);
        }
        onToggle?.Invoke();

        // The cooldown starts wherever the toggle is applied, including on each client that
        // receives the telegram.
        StartCoroutine(ToggleCooldown());
    }

    public void ToggleObjects()
    {
        if (canToggle)
        {
            ApplyNetworkToggle();
        }
    }

    private IEnumerator ToggleCooldown()
    {
        canToggle = false;
        yield return waitSeconds;
        canToggle = true;
    }

}
