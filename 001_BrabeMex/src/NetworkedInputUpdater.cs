/*
 * Keeps a keyboard text field and a video search in step across networked clients.
 * UpdateKeyboardInputNetworked broadcasts the local text to all clients, and each receiver, sender
 * included, copies it into its field and runs a search. LazyRegister binds the telegram names to
 * the private handlers and must run before those telegrams arrive.
 */
using Autohand;
using Autohand.Demo;
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using VRKeyboard.Utils;
using TelegramSystem;

public class NetworkedInputUpdater : MonoBehaviourPun, TelegramSystem.ILazyTelegram
{
    KeyboardManager keyboardManager;

    [SerializeField]
    private Text inputField;
    [SerializeField]
    private YouTubeSearch youtubeSearch;

    public void UpdateKeyboardInputNetworked()
    {
        photonView.SendTelegram("UpdateKeyboardInput", RpcTarget.All, inputField.text);
    }

    private void UpdateKeyboardInput(string text)
    {
        inputField.text = text;

        Search();
    }

    private void SearchNetworked()
    {
        photonView.SendTelegram("SearchForVideos", RpcTarget.All);
    }

    private void Search()
    {
        youtubeSearch.Search();
    }

    public void LazyRegister()
    {
        TelegramSystem.Telegram.Register("UpdateKeyboardInput", photonView, new System.Action<string>(UpdateKeyboardInput));
        TelegramSystem.Telegram.Register("SearchForVideos", photonView, new System.Action(Search));
    }
}
