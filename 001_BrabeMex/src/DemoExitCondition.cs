/*
 * Space reloads the active scene by name, restarting it from its saved state; Escape quits the
 * application, which takes effect in a built player.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class DemoExitCondition : MonoBehaviour
{
    // Update is called once per frame
    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Space))
        {
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Application.Quit();
        }
    }
}
