/*
 * Base for lab computer pages: two empty OpenPage overloads to override, a return-to-desktop
 * request event, and an empty telegram registration hook.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class LabComputerPage : MonoBehaviourPun, ILazyTelegram
{
    public LabComputerPageDelegate onRequestToReturnToDesktop;

    public virtual void OpenPage(string detectiveName) { }
    public virtual void OpenPage() { }

    protected void RequestReturnToDesktop()
    {
        // Invoke is called without a null check, so at least one subscriber must be attached
        // before the page asks to return.
        onRequestToReturnToDesktop.Invoke();
    }

    public virtual void LazyRegister() { }

    public delegate void LabComputerPageDelegate();
}
