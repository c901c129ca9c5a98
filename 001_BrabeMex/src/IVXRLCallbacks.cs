/// <summary>
/// Callback contract for VXRL lifecycle events. Every member must be implemented, even as an empty
/// body, since none carries a default. The method names match VXRLCallbackMethod members one to one
/// and in the same order, so renaming or adding a callback here leaves that enum out of step unless
/// it is changed too.
/// </summary>
public interface IVXRLCallbacks
{
    // Called after modules are loaded into VXRL's Main Menu. 
    void OnModulesLoaded();

    // Called after spawnables are loaded into VXRL's main scene. 
    void OnSpawnablesLoaded();
    
    // Called immediately before VXRL's simulation reloads, all references will stop working.
    void OnBeforeReload();
    
    // Called after the reload is completed IF you used the VXRL_REF.EnqueueReload() function. 
    void OnReloadComplete();
    
    // Called when the game's language is changed. The string is LanguageLoc.LanguageCode, but you can access VXRL_REF.LanguageLoc to test reasults. 
    void OnLanguageChanged(string language);

    // Called after a player has logged in. Make dev menu visible here or hide if you have to. You can then access all VXRL_REF functions. 
    void OnLoginSuccessful();

    // Called when the cheats function is enabled.
    void OnDevCheats();

    // Called when AdminRemoteManager decides we should be logged out. 
    // Invokes OnLoginSuccessful -> OnForcedLogout -> OnLogoutSuccessful in that order.
    // If you're not logged in at that time, the OnLoginSuccessful callback will only invoke after the Login UI is closed!
    void OnForcedLogout();

    // Called when the system is informed we are logging out (OnLogout*())
    void OnLogoutSuccessful();

    // Basically when someone goes AFK, try avoid using this for important stuff, its for like stopping a looping audio source or saving some data should be pretty minimal.
    void OnPauseOrLoseFocus();

    // The same thing as above but coming back from AFK.
    void OnResumeOrGainFocus();

    // Called when local settings are updated, like for example local toggles for teleport mirror and grip req.
    void OnLocalSettingsUpdated();

    // Called when stuff like multiplying handscale and sensitivities updates. 
    void OnUserSettingsUpdated();

    // Called after new lobby settings (like those from ROOMSControlPanel) called after login and we recieve the remote configs. Also lobby config editor menu. 
    void OnRemoteSettingsReceived();

     // Called after you've pulled all of your files from the server.. this is the base request for things like game files and so on. 
    void OnUserFilesFetched();

    // Called after your avatar value is updated server side, you can then access it using VXRL_REF.AvatarName
    void OnAvatarUpdated();

    // Called when lobby rooms is updated and you should update your LOBBY UI to show the new rooms.
    void OnUpdatedRoomList();

    // Occurs when VXRL_REF.SetNickname() is fully complete and you will see it if you check VXRL_REF.LOCAL_VRIG_DATA.PUNNickName
    void OnNickNameChanged();

    // Occurs once hand tracking or controller hands have been setup you can run Init stuff like making your own objects and attaching them to the .link GO's of the StandaloneControllersEnabled class. Start is a bit to early, avoid using AWAKE all around for stuff that might actually use this since it's risky. 
    void OnHandsInitialized();

    // When the room is fully loaded post spawn and such. 
    void OnDevRoomLoaded();

    // Occurs when VXRL_REF.JoinAndEnterRoom(VXRLModuleInfo) IS SUCCESSFUL within VXRLRoomManager. 
    void OnModuleJoinedAndEntered(VXRLModuleInfo moduleID);

    /// <summary>
    /// Counterpart to OnModuleJoinedAndEntered, but it passes no VXRLModuleInfo, so an implementer
    /// that needs to know which module was left must keep the one it received on entry.
    /// </summary>
    void OnModuleExited();

    // Called from the session owners VXRLRoomManager script when we click red stop button at top! 
    void OnSessionEndedByHost();


}
