/*
 * Judges what the player drops onto a PlacePoint. The placed object is parented to the place
 * point, its name is compared with the expected one, and particles and a sound show whether it was
 * right or wrong. A correct placement marks the segment complete, raises OnCorrectPlaced and asks
 * RoboticsLessonManager to recheck lesson one.
 */
using UnityEngine;
using Autohand;
using UnityEngine.Events;

/// <summary>
/// Makes sure the AudioSource and PlacePoint that Start fetches with GetComponent exist.
/// </summary>
[RequireComponent(typeof(AudioSource), typeof(PlacePoint))]

public class PlacePointParticle : MonoBehaviour
{

    [SerializeField] private Material correctParticleMaterial;
    [SerializeField] private Material incorrectParticleMaterial;
    [SerializeField] private ParticleSystem particleSys;
    private ParticleSystemRenderer particleRenderer;

    [SerializeField] private AudioClip answerCorrectSound;
    [SerializeField] private AudioClip answerIncorrectSound;

    [SerializeField] private string desiredPlaceName;
    public bool segmentComplete = false;

    private PlacePoint placePoint;

    AudioSource audioSource;

    public UnityEvent OnCorrectPlaced;

    private void Start()
    {
        placePoint = GetComponent<PlacePoint>();
        audioSource = GetComponent<AudioSource>();
        particleRenderer = particleSys.GetComponent<ParticleSystemRenderer>();

        placePoint.OnPlace.AddListener(CheckCorrectAnswer);
    }

    public void CheckCorrectAnswer(PlacePoint placePoint, Grabbable grabbable)
    {
        grabbable.transform.parent = placePoint.placedOffset.transform;
        // Exact, case-sensitive match on the placed GameObject's name.
        if (grabbable.name.Equals(desiredPlaceName))
        {
            particleRenderer.material = correctParticleMaterial;
            particleSys.Play();
            audioSource.PlayOneShot(answerCorrectSound);
            OnCorrectPlaced.Invoke();
            // This is set before the manager call, because CheckLessonOneComplete reads
            // segmentComplete on every place point; nothing in this class clears it again.
            segmentComplete = true;
            RoboticsLessonManager.Instance.CheckLessonOneComplete();
        }
        else
        {
            particleRenderer.material = incorrectParticleMaterial;
            particleSys.Play();
            audioSource.PlayOneShot(answerIncorrectSound);
        }
    }
}
