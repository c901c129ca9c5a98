/*
 * GoToScene loads the given scene by name, unless a VXRLJoinState instance exists and reports
 * BeganInLobbyOrStartingScene, in which case the call does nothing.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using BrabeMex.Startup;

public class SceneSelect : MonoBehaviour
{
    public string WhichSceneIsTheDesiredSceneInTheBuildSettings;

    public void GoToScene(string scene)
    {
        if (VXRLJoinState.Instance && VXRLJoinState.Instance.BeganInLobbyOrStartingScene)
        {
            // Don't load ever
        }else
        {
            SceneManager.LoadScene(scene);
        }
        
    }
}
