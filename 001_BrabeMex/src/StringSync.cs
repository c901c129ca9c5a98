/*
 * Shares one string across clients through a buffered telegram. Only the owner's UpdateString
 * sends it. Every received value goes through SetString_Network into CurrentString, whose setter
 * fires StringChanged only when the value actually changes.
 */
using Photon.Pun;
using TelegramSystem;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class StringSync : MonoBehaviourPun, ILazyTelegram
{
    private string currentValue = "";

    public UnityEvent<string> StringChanged;

    public string CurrentString
    {
        get => currentValue;
        set
        {
            if (currentValue != value)
            {
                currentValue = value;
                StringChanged.Invoke(currentValue);
            }
        }
    }

    public void LazyRegister()
    {
        Telegram.Register("SyncString", photonView, new System.Action<string>(SetString_Network));
    }

    private void SetString_Network(string ToSync)
    {
        if (CurrentString == ToSync)
        {
            return;
        }

        CurrentString = ToSync;

        Debug.Log("RECIEVE STRING: " + CurrentString);
    }

    private void Start()
    {
    }

    /// <summary>
    /// CurrentString is not set here; it changes only when the SyncString handler runs, and calls
    /// from non-owners are dropped.
    /// </summary>
    public void UpdateString(string Input)
    {
        if (photonView.IsMine)
        {
            Debug.Log("SYNC STRING: " + Input);
            photonView.SendTelegram("SyncString", RpcTarget.AllBuffered, Input);
        }
    }

    private void Update()
    {
    }
}
