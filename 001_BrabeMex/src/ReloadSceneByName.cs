/*
 * ReloadScene loads the scene named by sceneName, replacing the scenes currently loaded.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class ReloadSceneByName : MonoBehaviour
{
    public string sceneName;
    public void ReloadScene()
    {
        SceneManager.LoadScene(sceneName);
    }
}
