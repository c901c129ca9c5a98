/*
 * Makes a Photon PUN callbacks component that also implements IVXRLCallbacks, giving each of its
 * methods an empty virtual body. A subclass can then receive both network and VXRL events,
 * overriding only those it needs.
 */
using Photon.Pun;
using BrabeMex.Startup;

public class VXRLCallbacksPun : MonoBehaviourPunCallbacks, IVXRLCallbacks
{
    /// <summary>
    /// Empty bodies do nothing, so an override may skip calling base without losing any behavior.
    /// </summary>
    public virtual void OnModulesLoaded()
    {
    }
    
    public virtual void OnSpawnablesLoaded()
    {
    }
    
    public virtual void OnBeforeReload()
    {
    }
    
    public virtual void OnReloadComplete()
    {
    }
    
    /// <summary>
    /// Receives the language string passed to the callback.
    /// </summary>
    public virtual void OnLanguageChanged(string language)
    {
    }

    public virtual void OnLoginSuccessful()
    {
    }
    
    public virtual void OnDevCheats()
    {
    }
    
    public virtual void OnForcedLogout()
    {
    }
    
    public virtual void OnLogoutSuccessful()
    {
    }
    
    public virtual void OnPauseOrLoseFocus()
    {
    }
    
    public virtual void OnResumeOrGainFocus()
    {
    }

    public virtual void OnLocalSettingsUpdated()
    {
    }
    
    public virtual void OnUserSettingsUpdated()
    {
    }

    public virtual void OnRemoteSettingsReceived()
    {
    }
    
    public virtual void OnUserFilesFetched()
    {
    }
    
    public virtual void OnAvatarUpdated()
    {
    }
    
    public virtual void OnUpdatedRoomList()
    {
    }

    public virtual void OnNickNameChanged()
    {
    }
    
    public virtual void OnHandsInitialized()
    {
    }
    
    public virtual void OnDevRoomLoaded()
    {
    }
    
    /// <summary>
    /// Receives the VXRLModuleInfo of the module joined.
    /// </summary>
    public virtual void OnModuleJoinedAndEntered(VXRLModuleInfo moduleID)
    {
    }
    
    public virtual void OnModuleExited()
    {
    }

    public virtual void OnSessionEndedByHost()
    {
    }
}
