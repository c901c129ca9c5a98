/*
 * Turns a UI Button click into a networked event. A click sends a ButtonClickNetworked telegram
 * through this object's PhotonView to all clients, the sender included. On each client where
 * LazyRegister has registered OnButtonClick for that name, OnClickNetworked is invoked.
 */
using Photon.Pun;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TelegramSystem;

[RequireComponent(typeof(Button))]
public class NetworkedButton : MonoBehaviourPun, ILazyTelegram
{
    private Button button;

    [SerializeField]
    private UnityEvent OnClickNetworked;

    private void Start()
    {
        button = this.GetComponent<Button>();
        button.onClick.AddListener(OnButtonClickNetworked);
    }

    private void OnButtonClickNetworked()
    {
        photonView.SendTelegram("ButtonClickNetworked", RpcTarget.All);
    }

    private void OnButtonClick()
    {
        OnClickNetworked.Invoke();
    }

    public void LazyRegister()
    {
        Telegram.Register("ButtonClickNetworked", this.photonView, OnButtonClick);
    }
}
