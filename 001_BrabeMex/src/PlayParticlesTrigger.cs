using UnityEngine;

public class PlayParticlesTrigger : MonoBehaviour
{
    [SerializeField] ParticleSystemManager particles;

    // The public method that we use to trigger the particles
    public void PlayParticles()
    {
        // Lets UnityEvents fire the shared correct-answer particles.
        particles.Correct();
    }
}
