/*
 * Moves the current Photon room to a module when the local client is master. It closes the room,
 * writes ModuleID and SceneIndex into the room's custom properties, starts the module download,
 * waits for the download state to pass its cache check when needed, then pilots to the next
 * module. A one-second cooldown, counted down in Update, drops repeat calls.
 */
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using BrabeMex.Startup;

public class PilotConfirmationScreen : MonoBehaviour
{
    /// <summary>
    /// Seconds left before another send is accepted.
    /// </summary>
    float cooldown;
    void Update()
    {
        if (cooldown > 0)
            cooldown -= Time.deltaTime;
    }

    public void SendRoomToModule()
    {
        // Uses the currently stored module and scene 0.
        SendRoomToModule(VXRLDownloadState.Instance.CurrentStoredModule, 0);
    }

    public void SendRoomToModule(VXRLModuleInfo moduleInfo, int sceneIndex)
    {
        if (cooldown > 0)
            return;

        // The returned task is not awaited, so it runs on its own.
        SendRoomToModuleCoroutine(moduleInfo, sceneIndex);
    }

    async Task SendRoomToModuleCoroutine(VXRLModuleInfo moduleInfo, int sceneIndex)
    {
        if (!PhotonNetwork.InRoom || !PhotonNetwork.IsMasterClient)
            return;
        if (cooldown > 0)
            return;
        // Set before the first await so a second call in the meantime returns early.
        cooldown = 1;

        PhotonNetwork.CurrentRoom.IsOpen = false;
        await Awaitable.NextFrameAsync();
        Hashtable hashtable = new Hashtable();
        // Copies every existing property so only the two keys below change.
        foreach (var prop in PhotonNetwork.CurrentRoom.CustomProperties)
            hashtable.Add(prop.Key, prop.Value);

        if (hashtable.ContainsKey("ModuleID"))
            hashtable["ModuleID"] = moduleInfo.ModuleID;
        else
            hashtable.Add("ModuleID", moduleInfo.ModuleID);

        if (hashtable.ContainsKey("SceneIndex"))
            hashtable["SceneIndex"] = sceneIndex;
        else
            hashtable.Add("SceneIndex", sceneIndex);
        PhotonNetwork.CurrentRoom.SetCustomProperties(hashtable);

        await Awaitable.NextFrameAsync();

        moduleInfo.Download();
        LocalPlayerManager.NetworkPlayerRef.TelegramDispatch.RequestStartDownload(moduleInfo);

        if (VXRLDownloadState.Instance.GetCurrentState == "DownloadsFailed" ||
            VXRLDownloadState.Instance.CurrentStoredModule == null ||
            VXRLDownloadState.Instance.CurrentStoredModule.ModuleID != moduleInfo.ModuleID)
        {
            // Waits for the state to enter CheckingForCache and then leave it; without the first
            // loop the second would exit at once.
            while (VXRLDownloadState.Instance.GetCurrentState != "CheckingForCache")
                await Awaitable.NextFrameAsync();

            while (VXRLDownloadState.Instance.GetCurrentState == "CheckingForCache")
                await Awaitable.NextFrameAsync();
        }

        await Awaitable.NextFrameAsync();
        LocalPlayerManager.GetInstance.leaveRoom.PilotToNextModule();
    }
}
