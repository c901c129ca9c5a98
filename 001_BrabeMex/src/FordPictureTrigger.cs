/*
 * On its first activation, plays the audio source and deactivates every listed object; the
 * activated flag makes further calls do nothing.
 */
using UnityEngine;

public class FordPictureTrigger : MonoBehaviour
{
    [SerializeField] private AudioSource audiosource;
    [SerializeField] private GameObject[] gameObjects;

    private bool activated;
    public void ActivateTrigger()
    {
        if (!activated)
        {
            audiosource.Play();

            foreach (GameObject gameObject1 in gameObjects)
            {
                gameObject1.SetActive(false);
            }

            activated = true;
        }
    }
}
