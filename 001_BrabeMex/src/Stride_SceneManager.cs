/*
 * Reloads the active scene on request and, after each scene load, moves the object tagged Player
 * to the spawnpoint. OnEnable registers the load handler and OnDisable removes it.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class Stride_SceneManager : MonoBehaviour
{
    [SerializeField] private GameObject spawnpoint;

    public void ResetCurrentScene()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        GameObject player = GameObject.FindWithTag("Player");
        Transform spawnpoint = this.spawnpoint.transform;
    

        if (player != null && spawnpoint != null)
        {
            // A CharacterController applies its own position while enabled. It is therefore turned
            // off for the transform change and turned back on afterwards.
            CharacterController controller = player.GetComponent<CharacterController>();
            if (controller != null)
            {
                controller.enabled = false;
            }

            player.transform.position = spawnpoint.position;
            player.transform.rotation = spawnpoint.rotation;

            if (controller != null)
            {
                controller.enabled = true;
            }
        }
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
}
