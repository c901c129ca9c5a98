/*
 * Plays the water particle and its sound every totalTime seconds.
 */
using UnityEngine;

public class WaterDrop : MonoBehaviour
{
    [SerializeField] private float totalTime = 10f;
    [SerializeField] private ParticleSystem waterParticle;
    [SerializeField] private AudioSource waterAudioSource;

    private float timeRemaining;

    // Update is called once per frame
    void Update()
    {
        // timeRemaining starts at 0, so the first drip fires on the first frame; resetting to
        // totalTime instead of adding it drops any overshoot.
        timeRemaining -= Time.deltaTime;

        if(timeRemaining <= 0.0f)
        {
            timeRemaining = totalTime;
            waterParticle.Play();
            waterAudioSource.Play();
        }
    }
}
