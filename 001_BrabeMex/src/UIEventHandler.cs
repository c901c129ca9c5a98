/*
 * Turns pointer enter, exit, click and up on a UI element into calls on UnityEvent arrays assigned
 * in the inspector. For each kind of event, a flag chooses the path. With the flag off, the events
 * run locally on the client that raised them. With it on, only the master client sends a named
 * telegram through the PhotonView to every client via the server, and the handler registered in
 * LazyRegister runs the same array there. So with a flag set, a non-master client's pointer action
 * does nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Photon.Pun;
using TelegramSystem;

public class UIEventHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, IPointerUpHandler, ILazyTelegram
{
    [SerializeField] private bool playClickNetworkedIfHost;
    [SerializeField] private bool playHoverNetworkedIfHost;
    [SerializeField] private bool playHoverExitNetworkedIfHost;
    [SerializeField] private bool playPointerUpNetworkedIfHost;
    [SerializeField] private PhotonView optionalPhotonView;
    
    [SerializeField] private UnityEvent[] HoverEnterEvents;
    [SerializeField] private UnityEvent[] HoverExitEvents;
    [SerializeField] private UnityEvent[] PointerClickEvents;
    [SerializeField] private UnityEvent[] PointerUpEvents;

    public void LazyRegister()
    {
        // Handlers are registered only when a PhotonView is assigned. Each string here is the same
        // key that the matching SendTelegram call below uses.
        if (optionalPhotonView != null)
        {
            Telegram.Register("InvokePointerClickEventNetworked", optionalPhotonView, InvokePointerClickEventNetworked);
            Telegram.Register("InvokeHoverEventNetworked", optionalPhotonView, InvokeHoverEventNetworked);
            Telegram.Register("InvokeHoverExitEventNetworked", optionalPhotonView, InvokeHoverExitEventNetworked);
            Telegram.Register("InvokePointerUpEventNetworked", optionalPhotonView, InvokePointerUpEventNetworked);
        }
    }
    
    public void OnPointerClick(PointerEventData eventData) 
    {
        if (playClickNetworkedIfHost)
        {
            // AllViaServer includes the sender, so the master client also runs the click events
            // through InvokePointerClickEventNetworked rather than locally.
            if (PhotonNetwork.IsMasterClient)
                optionalPhotonView.SendTelegram("InvokePointerClickEventNetworked", RpcTarget.AllViaServer);
        }
        else
        {
            foreach (var clickEvent in PointerClickEvents)
            {
                // Null entries are skipped, and the other events run in array order.
                clickEvent?.Invoke();
            }
        }
    }    
    
    public void OnPointerEnter(PointerEventData eventData) 
    {
        if (playHoverNetworkedIfHost)
        {
            if (PhotonNetwork.IsMasterClient)
                optionalPhotonView.SendTelegram("InvokeHoverEventNetworked", RpcTarget.AllViaServer);
        }
        else
        {
            foreach (var hoverEvent in HoverEnterEvents)
            {
                hoverEvent?.Invoke();
            }
        }
    }
    
    public void OnPointerExit(PointerEventData eventData) 
    {
        if (playHoverExitNetworkedIfHost)
        {
            if (PhotonNetwork.IsMasterClient)
                optionalPhotonView.SendTelegram("InvokeHoverExitEventNetworked", RpcTarget.AllViaServer);
        }
        else
        {
            foreach (var hoverExitEvent in HoverExitEvents)
            {
                hoverExitEvent?.Invoke();
            }
        }
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (playPointerUpNetworkedIfHost)
        {
            if (PhotonNetwork.IsMasterClient)
                optionalPhotonView.SendTelegram("InvokePointerUpEventNetworked", RpcTarget.AllViaServer);
        }
        else
        {
            foreach (var pointerUpEvent in PointerUpEvents)
            {
                pointerUpEvent?.Invoke();
            }
        }
    }

    /// <summary>
    /// This is the receiving end of the networked path. The four Invoke...Networked methods mirror
    /// the local branches of their pointer handlers.
    /// </summary>
    private void InvokePointerClickEventNetworked()
    {
        foreach (var clickEvent in PointerClickEvents)
        {
            clickEvent?.Invoke();
        }
    }
    
    private void InvokeHoverEventNetworked()
    {
        foreach (var hoverEvent in HoverEnterEvents)
        {
            hoverEvent?.Invoke();
        }
    }
    
    private void InvokeHoverExitEventNetworked()
    {
        foreach (var hoverExitEvent in HoverExitEvents)
        {
            hoverExitEvent?.Invoke();
        }
    }

    private void InvokePointerUpEventNetworked()
    {
        foreach (var pointerUpEvent in PointerUpEvents)
        {
            pointerUpEvent?.Invoke();
        }
    }
}
