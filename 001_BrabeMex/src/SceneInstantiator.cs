/*
 * Three seconds after Start, loads sceneName additively, keeping the current scene loaded
 * alongside it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneInstantiator : MonoBehaviour
{
    public string sceneName;
    void Start()
    {
        StartCoroutine(DelayedLoadScene());
    }

    private IEnumerator DelayedLoadScene()
    {
        yield return new WaitForSeconds(3f);
        SceneManager.LoadScene(sceneName, LoadSceneMode.Additive);
    }
}
