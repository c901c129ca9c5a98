/*
 * Grabbing the suit cancels the grab at once, plays a sound and, 1.5 seconds later, deactivates
 * the suit's parent object.
 */
using Autohand;
using System.Collections;
using UnityEngine;

public class ApplySuit : MonoBehaviour
{
    [SerializeField]
    private AudioSource applySuitAudioSource;

    private Grabbable grabComponent;

    private void Start()
    {
        grabComponent = GetComponent<Grabbable>();
        grabComponent.OnGrabEvent += OnGrabSuit;
    }

    private void OnGrabSuit(Hand hand, Grabbable grabbable)
    {
        hand.Release();
        // With handType set to none, no further hand can take the suit during the wait.
        grabbable.handType = HandType.none;
        StartCoroutine(PutOnSuitCoroutine());
    }

    private IEnumerator PutOnSuitCoroutine()
    {
        applySuitAudioSource.Play();
        yield return new WaitForSeconds(1.5f);
        transform.parent.gameObject.SetActive(false);
    }
}
