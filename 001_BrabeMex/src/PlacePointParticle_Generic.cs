/*
 * Judges each object placed on this object's PlacePoint by exact name against desiredPlaceName and
 * plays particles with a matching material and sound. On a match it fires OnCorrectPlaced and sets
 * segmentComplete.
 */
using UnityEngine;
using UnityEngine.Events;
using Autohand;

public class PlacePointParticle_Generic : MonoBehaviour
{
    [SerializeField] private Material correctParticleMaterial;
    [SerializeField] private Material incorrectParticleMaterial;
    [SerializeField] private ParticleSystem particleSys;
    private ParticleSystemRenderer particleRenderer;
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip answerCorrectSound;
    [SerializeField] private AudioClip answerIncorrectSound;
    [SerializeField] private string desiredPlaceName;
    public bool segmentComplete = false;
    private PlacePoint placePoint;

    public UnityEvent OnCorrectPlaced;

    private void Start() {
        placePoint = GetComponent<PlacePoint>();
        particleRenderer = particleSys.GetComponent<ParticleSystemRenderer>();
        placePoint.OnPlace.AddListener(CheckCorrectAnswer);
    }

    public void CheckCorrectAnswer(PlacePoint placePoint, Grabbable grabbable){
        // Reparenting under placedOffset happens before the name check, so wrong objects are
        // attached as well.
        grabbable.transform.parent = placePoint.placedOffset.transform;
        if (grabbable.name.Equals(desiredPlaceName))
        {
            particleRenderer.material = correctParticleMaterial;
            audioSource.PlayOneShot(answerCorrectSound);
            particleSys.Play();
            OnCorrectPlaced.Invoke();
            // Nothing here clears segmentComplete, so it stays true after the correct object is
            // removed.
            segmentComplete = true;
        }
        else
        {
            particleRenderer.material = incorrectParticleMaterial;
            particleSys.Play();
            audioSource.PlayOneShot(answerIncorrectSound);
        }
    }
}
