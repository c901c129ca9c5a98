/*
 * Goggles that touch a rigidbody tagged FaceTrigger play a sound, leave any hand holding them and
 * deactivate themselves.
 */
using UnityEngine;
using BrabeMex.Misc;

public class ApplyGoggles : MonoBehaviour
{
    [SerializeField]
    private AudioSource putOnGogglesAudio;

    private Autohand.Grabbable grabComponent;

    private void Start()
    {
        grabComponent = GetComponent<Autohand.Grabbable>();
    }

    private void OnTriggerEnter(Collider other)
    {
        // Colliders with no attached rigidbody are skipped before the tag is read.
        if (other.attachedRigidbody && other.attachedRigidbody.gameObject.IsTaggedAs("FaceTrigger"))
        {
            putOnGogglesAudio.Play();
            grabComponent.ForceHandsRelease();
            gameObject.SetActive(false);
        }
    }
}
