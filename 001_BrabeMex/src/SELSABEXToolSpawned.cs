/*
 * Behaviour for a spawned networked tool. It hides its sections when enabled and shows them again
 * once the player is in a Photon or dev room. The owner-only or others-only section is chosen by
 * photonView ownership. On the owner, it raises DespawnEvent after the grabbable has gone unheld
 * for long enough.
 */
using System;
using System.Collections;
using NaughtyAttributes;
using Photon.Pun;
using UnityEngine;

public class SELSABEXToolSpawned : MonoBehaviourPun
{
    public Transform menuPoint;
    public GameObject networkedSection;

    public GameObject ownerOnlySection;
    public GameObject othersOnlySection;

    public bool showMenuByDefault;

    public Autohand.Grabbable grabbable;

    public MeshFilter meshForParticle;

    public Action HideMenuEvent;
    public Action ShowMenuEvent;
    public Action DespawnEvent;

    private Coroutine enableCoroutine;
    private float despawnCounter;

    private void OnEnable()
    {
        if (networkedSection)
        {
            networkedSection.SetActive(false);
        }

        if (ownerOnlySection)
        {
            ownerOnlySection.SetActive(false);
        }

        if (othersOnlySection)
        {
            othersOnlySection.SetActive(false);
        }

        if (enableCoroutine != null)
        {
            StopCoroutine(enableCoroutine);
            enableCoroutine = null;
        }

        // A pending coroutine from an earlier enable is stopped first, so a fast disable and
        // re-enable never runs two delayed reveals.
        enableCoroutine = StartCoroutine(DelayedEnable());
    }

    private IEnumerator DelayedEnable()
    {
        do
        {
            yield return new WaitForSeconds(0.5f);
        }
        // The join state is polled every half second, so sections appear up to 0.5 s after the
        // room is joined, and never if the state is never reached.
        while (!(BrabeMex.Startup.VXRLJoinState.Instance.GetCurrentState == BrabeMex.Startup.VXRLJoinState.InPhotonRoom ||
                 BrabeMex.Startup.VXRLJoinState.Instance.GetCurrentState == BrabeMex.Startup.VXRLJoinState.InDevRoom));

        if (networkedSection)
        {
            networkedSection.SetActive(true);
        }

        if (ownerOnlySection)
        {
            // Exactly one of the owner and others sections is shown, based on ownership at reveal
            // time.
            ownerOnlySection.SetActive(photonView.IsMine);
        }

        if (othersOnlySection)
        {
            othersOnlySection.SetActive(!photonView.IsMine);
        }

        enableCoroutine = null;
    }

    private void OnDisable()
    {
        if (networkedSection)
        {
            networkedSection.SetActive(false);
        }

        if (ownerOnlySection)
        {
            ownerOnlySection.SetActive(false);
        }

        if (othersOnlySection)
        {
            othersOnlySection.SetActive(false);
        }
    }

    /// <summary>
    /// Base tools have no extra conditions; the watch menu calls this override point to block
    /// spawning.
    /// </summary>
    public virtual bool AdditionalSpawnRequirements()
    {
        return true;
    }

    private void Update()
    {
        // Only the owner counts idle time, so remote copies never raise DespawnEvent.
        if (!photonView || !photonView.IsMine || !grabbable)
        {
            return;
        }

        // Any frame held resets the count, so despawn needs more than 150 seconds of continuous
        // release. The counter is not reset after the event fires.
        if (grabbable.IsHeld())
        {
            despawnCounter = 0;
        }
        else
        {
            despawnCounter += Time.deltaTime;
        }

        //museum goers are usually dropping off their drawings after <2.5 mins, so we need to either detect less-than-automated states or use the utmost margin and expect a longer-lasting drawing
        if (despawnCounter > 150)
        {
            DespawnEvent?.Invoke();
        }
    }
}
