/*
 * Plays a tool's use and unuse effects on every client through a telegram system. LazyRegister
 * registers the "UseTool" and "UnUseTool" handlers against this object's PhotonView. The RPC
 * methods send those same names with RpcTarget.All. Use and UnUse set or clear one animator bool,
 * play an optional sound and raise an extra event, so the names sent and the names registered must
 * match.
 */
using UnityEngine;
using UnityEngine.Events;
using Photon.Pun;
using TelegramSystem;

public class UseTool : MonoBehaviour, ILazyTelegram
{
    [SerializeField] private Animator Anim;
    [SerializeField] private string AnimCommand;
    [SerializeField] private AudioClip UseSound;
    [SerializeField] private AudioClip UnuseSound;
    [SerializeField] private AudioSource SoundEffectEmitter;

    [SerializeField] private UnityEvent extraUseAction;
    [SerializeField] private UnityEvent extraUnUseAction;

    private PhotonView photonView;

    void Start()
    {
        // An AudioSource on this object replaces the one set in the inspector; otherwise the
        // inspector value is kept.
        if (GetComponent<AudioSource>() != null)
        {
            SoundEffectEmitter = GetComponent<AudioSource>();
        }
        
        photonView = GetComponent<PhotonView>();
    }

    public void LazyRegister()
    {
        // Registration can come before Start, so Start runs first to fetch the PhotonView that
        // registration needs.
        if (!photonView)
        {
            Start();
        }
        
        Telegram.Register("UseTool", photonView, Use);
        Telegram.Register("UnUseTool", photonView, UnUse);
    }
    
    #region Tool Use
    public void RPCUseTool()
    {
        photonView.SendTelegram("UseTool", RpcTarget.All);
    }
    
    private void Use()
    {
        if (Anim != null)
        {
            Anim.SetBool(AnimCommand, true);
        }        

        // Only the clip is checked, so a sound clip needs an emitter, from the inspector or from
        // this object.
        if (UseSound != null)
        {
            SoundEffectEmitter.PlayOneShot(UseSound);
        }

        extraUseAction?.Invoke();
    }
    #endregion

    #region Tool Unused
    public void RPCUnUseTool()
    {
        photonView.SendTelegram("UnUseTool", RpcTarget.All);
    }

    private void UnUse()
    {
        if (Anim != null)
        {
            Anim.SetBool(AnimCommand, false);
        }
        
        if (UnuseSound != null)
        {
            SoundEffectEmitter.PlayOneShot(UnuseSound);
        }

        extraUnUseAction?.Invoke();
    }
    #endregion
}
