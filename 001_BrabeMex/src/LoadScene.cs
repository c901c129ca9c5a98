using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadScene : MonoBehaviour
{
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    /// <summary>
    /// scene has to be a scene name or path included in the build settings.
    /// </summary>
    public void ChangeScene(string scene)
    {
        SceneManager.LoadScene(scene);
    }
}
