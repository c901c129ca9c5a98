/*
 * Load and LoadScene both load the scene named by SceneName; Exit calls Application.Quit, which
 * does nothing in the editor.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SwitchScene : MonoBehaviour
{
    public string SceneName;

    public void Load()
    {
        LoadNewScene();
    }

    private void LoadNewScene()
    {
        SceneManager.LoadScene(SceneName);
    }

    public void Exit()
    {
        Application.Quit();
    }

    public void LoadScene()
    {
        SceneManager.LoadScene(SceneName);
    }
}
