/*
 * Keeps a label for where the player is and reports it in each heartbeat. The label is recomputed
 * whenever a scene loads, and once at start. Starting scene, loading, lobby and current module
 * take precedence in that order.
 */
using UnityEngine;
using static SantaSystem;
using BrabeMex.Startup;
using UnityEngine.SceneManagement;

public class SantaModuleListener : AbstractSource
{
    string _module = "none";

    /// <summary>
    /// The base enable and disable must still run, alongside the scene load subscription.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public override void OnDisable()
    {
        base.OnDisable();

        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void Start()
    {
        OnSceneLoaded();
    }

    /// <summary>
    /// Default parameters let Start call this directly as well as from the scene loaded event.
    /// </summary>
    void OnSceneLoaded(Scene scene = default, LoadSceneMode mode = default)
    {
        VXRLJoinState joinState = VXRLJoinState.Instance;
        VXRLDownloadState downloadState = VXRLDownloadState.Instance;

        // A missing join or download state counts as the starting scene.
        if (joinState == null || downloadState == null || joinState.IsInStartingScene)
        {
            _module = "Entering BrabeMex";
            return;
        }

        if (joinState.IsInIntermediaryScene)
        {
            _module = "Loading";
            return;
        }

        if (joinState.IsInLobby)
        {
            _module = "BrabeMex Lobby";
            return;
        }

        // An active module takes precedence over a stored one; "none" is used only when neither
        // exists.
        if (downloadState.CurrentModule != null)
        {
            _module = downloadState.CurrentModule.ModuleName;
            return;
        }

        if (downloadState.CurrentStoredModule != null)
        {
            _module = downloadState.CurrentStoredModule.ModuleName;
            return;
        }
        _module = "none";
    }

    protected override void Heartbeat(SantaData data, SantaServerState serverState)
    {
        data.Add("module", _module);
    }
}
