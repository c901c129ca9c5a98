/*
 * After `time` seconds, loads the scene with the next build index through SceneChanger, then
 * disables itself so it fires only once.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.IO;

public class AutoChangeScene : MonoBehaviour
{
    
    public float time;
    private float t;
    private void Update()
    {
        if (t < time)
        {
            t += Time.deltaTime;
        }
        else
        {
            // The scene is passed by its file name, stripped of its folder and extension.
            SceneChanger.ChangeScene(Path.GetFileNameWithoutExtension(SceneUtility.GetScenePathByBuildIndex(SceneManager.GetActiveScene().buildIndex + 1)));
            enabled = false;
        }

    }
}
