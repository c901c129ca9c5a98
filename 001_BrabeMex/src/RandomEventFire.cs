/*
 * Picks a random UnityEvent from eventArray and invokes it, either once through a button or
 * repeatedly in a coroutine with a random delay. When networked, the chosen index is sent as a
 * telegram to the selected players. Each receiver runs FireEvent through the handler LazyRegister
 * binds to the same name, so all receivers invoke the same event. Only the owner of the PhotonView
 * starts the loop, so a single client makes the random picks.
 */
using System.Collections;
using NaughtyAttributes;
using Photon.Pun;
using TelegramSystem;
using UnityEngine;
using UnityEngine.Events;

public class RandomEventFire : MonoBehaviour, ILazyTelegram
{
    [SerializeField]
    UnityEvent[] eventArray;
    public bool repeatRandomEvents;

    [ShowIf("repeatRandomEvents")]
    public bool startOnEnable;
    [ShowIf("repeatRandomEvents"), MinMaxSlider(0, 100)]
    public Vector2 secondsBetweenInvokes = new Vector2(1, 2);
    public bool networked;
    [ShowIf("networked")]
    [SerializeField] private PhotonView photonView;
    [ShowIf("networked")]
    public whoGetsIt targetPlayers;

    public void LazyRegister()
    {
        // The name must match the one FireEventNetworked sends, or received telegrams reach no
        // handler.
        Telegram.Register("FireEventNetwork", photonView, (System.Action<int>)FireEvent);
    }

    void OnEnable()
    {
        // The lookup runs only when networked, so objects that are not networked need no
        // PhotonView.
        if (photonView == null && networked)
        {
            photonView = GetComponent<PhotonView>();
        }

        if (startOnEnable)
        {
            StartInvokingLoop();
        }
    }

    private Coroutine eventRoutine;

    [Button(null, EButtonEnableMode.Always)]
    public void StartInvokingLoop()
    {
        if (networked && !photonView.IsMine)
        {
            return;
        }
        if (repeatRandomEvents)
        {
            eventRoutine = StartCoroutine(FireEventsLoop());
        }
    }
    [Button(null, EButtonEnableMode.Always)]
    public void StopInvokingLoop()
    {
        StopCoroutine(eventRoutine);
    }
    public enum whoGetsIt
    {
        All, AllBuffered, Others, OthersBuffered, Master
    }

    public void FireEvent(int eventIndex)
    {
        eventArray[eventIndex]?.Invoke();
    }

    /// <summary>
    /// Maps targetPlayers onto the matching RpcTarget, and Master goes to the master client only.
    /// The event fires on this client only if the target includes it.
    /// </summary>
    public void FireEventNetworked(int eventIndex)
    {
        if (targetPlayers == whoGetsIt.All)
        {
            photonView.SendTelegram("FireEventNetwork", RpcTarget.All, eventIndex);
        }

        if (targetPlayers == whoGetsIt.AllBuffered)
        {
            photonView.SendTelegram("FireEventNetwork", RpcTarget.AllBuffered, eventIndex);
        }

        if (targetPlayers == whoGetsIt.Others)
        {
            photonView.SendTelegram("FireEventNetwork", RpcTarget.Others, eventIndex);
        }

        if (targetPlayers == whoGetsIt.OthersBuffered)
        {
            photonView.SendTelegram("FireEventNetwork", RpcTarget.OthersBuffered, eventIndex);
        }

        if (targetPlayers == whoGetsIt.Master)
        {
            photonView.SendTelegram("FireEventNetwork", RpcTarget.MasterClient, eventIndex);
        }
    }

    [Button(null, EButtonEnableMode.Always)]
    public void FireRandomEventOneShot()
    {
        int randomEvent = UnityEngine.Random.Range(0, eventArray.Length);
        eventArray[randomEvent]?.Invoke();
    }

    [Button(null, EButtonEnableMode.Always)]
    public void FireRandomEventOneShotNetworked()
    {
        int randomEvent = UnityEngine.Random.Range(0, eventArray.Length);
        FireEventNetworked(randomEvent);

    }

    IEnumerator FireEventsLoop()
    {
        while (true)
        {
            yield return new WaitForSeconds(UnityEngine.Random.Range(secondsBetweenInvokes.x, secondsBetweenInvokes.y));
            // Checked on every pass, so an empty or cleared array just skips that turn while the
            // loop keeps waiting.
            if (eventArray != null && eventArray.Length > 0)
            {
                int randomEvent = UnityEngine.Random.Range(0, eventArray.Length);
                if (!networked)
                {
                    FireEvent(randomEvent);
                }
                else
                {
                    FireEventNetworked(randomEvent);
                }
            }
            continue;
        }
    }
}
