/*
 * ChangeSceneDelayed waits delayTime seconds and then calls SceneChanger.ChangeScene. That finds
 * the PlayerRig above the main camera and has it fade out over 0.5, with a callback that loads the
 * named scene.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;


public class SceneSwitcher : MonoBehaviour
{
    public float delayTime = 3.5f;

    public void ChangeSceneDelayed(string sceneName)
    {
        StartCoroutine(DelaySceneChange(sceneName));
    }

    private IEnumerator DelaySceneChange(string sceneName)
    {
        yield return new WaitForSeconds(delayTime);
        SceneChanger.ChangeScene(sceneName);
    }

}

public struct SceneChanger
{
    public string sceneName;

    public SceneChanger(string sceneName)
    {
        this.sceneName = sceneName;
    }

    public void ChangeScene()
    {
        SceneManager.LoadScene(sceneName);
    }

    /// <summary>
    /// Returns the ChangeScene method of a new struct as an Action, which captures the scene name
    /// for the fade callback.
    /// </summary>
    public static Action Get(string sceneName)
    {
        return new SceneChanger(sceneName).ChangeScene;
    }

    public static void ChangeScene(string sceneName)
    {
        Camera.main.transform.GetComponentInParent<PlayerRig>().FadeOut(SceneChanger.Get(sceneName), 0.5f);
    }
}
