/*
 * Lets the master client of a Photon room send the whole room to a module, or to another scene
 * index within the current module. Each request passes room, master and menu checks before the
 * module lookup. The unlocked check is public and static so other code can reuse it.
 */
using Photon.Pun;
using UnityEngine;
using BrabeMex.Startup;
using static VXRLMenu;

public class InRoomPiloting : MonoBehaviour
{
    public void PilotToModule(string moduleID)
    {
        InternalPilot(moduleID, 0);
    }
    
    public void PilotToInternalScene(int sceneIndex)
    {
        // Uses the module currently loaded, so the room stays in the same module and only the
        // scene index changes.
        InternalPilot(VXRLDownloadState.Instance.CurrentModule.ModuleID, sceneIndex);
    }

    private void InternalPilot(string moduleID, int sceneIndex)
    {
        // Room membership is checked before master status, and both must pass before any module
        // lookup is attempted.
        if (!PhotonNetwork.InRoom)
        {
            Debug.LogError("Could not pilot: Not in a Photon Room");
            return;
        }
        
        if (!PhotonNetwork.IsMasterClient)
        {
            Debug.LogError("Could not pilot: Not Master Client");
            return;
        }

        if (!MiniMenu)
        {
            Debug.LogError("Could not pilot: Mini Menu not instantiated");
            return;
        }
        
        if (!OfficialModuleListHolder.Modules.TryGetValue(moduleID, out VXRLModuleInfo info))
        {
            Debug.LogError("Could not pilot: Could not find module with ID \"" + moduleID + "\"");
        }

        // The room is sent only when the module is marked unlocked.
        if(CheckUnlockedStatus(moduleID))
            NonLobby.PilotConfirmation.SendRoomToModule(info, sceneIndex);
    }

    /// <summary>
    /// Returns false, with a logged error, when the menu is missing or the ID is not in the
    /// official list.
    /// </summary>
    public static bool CheckUnlockedStatus(string moduleID)
    {
        if (!MiniMenu)
        {
            Debug.LogError("Could not check: Mini Menu not instantiated");
            return false;
        }

        if (!OfficialModuleListHolder.Modules.TryGetValue(moduleID, out VXRLModuleInfo info))
        {
            Debug.LogError("Could not check: Could not find module with ID \"" + moduleID + "\"");
            return false;
        }

        return info.Unlocked;
    }
}
