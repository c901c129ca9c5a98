/*
 * Drives a wipe-down step in which a sprayed paper towel is scrubbed against the can until a
 * progress bar fills, after which the can sparkles and a fingerprint placing surface appears. The
 * collision callbacks record which towel body is touching. FixedUpdate reads that shared state
 * each physics step to advance progress and play squeaks. A coroutine then enables the fingerprint
 * surface after the wipe finishes. The bar and its text stay hidden until a sprayed towel first
 * touches the can.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using BrabeMex.Misc;

public class ForensicsSodaCan : MonoBehaviour
{
    bool isTouchingPaperTowel = false;
    Rigidbody paperTowelBody;

    [Header("Paper Towel Wipe")]
    [SerializeField] GameObject uiParentObj;
    [SerializeField] Transform wipeProgressBackgroundTransform;
    [SerializeField] TextMeshProUGUI wipeProgressText;
    [SerializeField] float maxBarXScale;
    [SerializeField] float wipeRate;
    [FormerlySerializedAs("paperTowelParticle")] 
    [SerializeField] ParticleSystem squeakyParticles;
    [Header("Audio")]
    [SerializeField] AudioSource paperTowelSqueakAudioSource;
    [SerializeField] AudioSource sparkleAudioSource;
    [SerializeField] AudioClip[] paperTowelSqueaks;
    float squeakSoundMaxTime = 2f;
    float squeakSoundCurrentTime = 0f;

    [Header("Finger Place Surface")]
    [SerializeField] FingerprintPlaceSurface fingerprintPlaceSurface;
    
    bool isWiped = false;

    bool firstPaperTowelTouch = false;

    float wipeProgressPercentage = 0;

    Vector3 wipeBackgroundCurrentScale;

    private void Start()
    {
        uiParentObj.SetActive(false);
        // Collapses the bar to zero width while keeping its y and z scale, so the x scale can
        // later be set straight to the 0 to 1 progress value.
        wipeBackgroundCurrentScale = new Vector3(0, wipeProgressBackgroundTransform.localScale.y, wipeProgressBackgroundTransform.localScale.z);
        wipeProgressBackgroundTransform.localScale = wipeBackgroundCurrentScale;
        // The fingerprint surface stays hidden until the wipe is done and the coroutine turns it
        // back on.
        fingerprintPlaceSurface.gameObject.SetActive(false);
    }

    private void FixedUpdate()
    {
        // Work continues only while a towel body is cached by OnCollisionEnter, and it stops for
        // good once isWiped is set.
        if (!isWiped && isTouchingPaperTowel && paperTowelBody != null)
        {
            if (wipeProgressPercentage < 1f)
            {
                // A towel resting against the can makes no progress; it has to move faster than
                // 0.3 units per second.
                if (paperTowelBody.linearVelocity.magnitude > 0.3f)
                {
                    // The timer gains 20 per second of scrubbing, so it passes the limit of 2
                    // after about 0.1 s, which gives roughly ten squeaks a second.
                    squeakSoundCurrentTime += Time.fixedDeltaTime * 20;
                    if (squeakSoundCurrentTime > squeakSoundMaxTime)
                    {
                        squeakSoundCurrentTime = 0f;
                        PlayRandomSqueakSound();
                    }
                    // Progress grows by wipeRate per second of scrubbing, so filling the bar takes
                    // 1 / wipeRate seconds; with a wipeRate of 0.25 that is 4 s.
                    wipeProgressPercentage += Time.fixedDeltaTime * wipeRate;
                    wipeBackgroundCurrentScale.x = wipeProgressPercentage;
                    wipeProgressBackgroundTransform.localScale = wipeBackgroundCurrentScale;
                    SetWipeProgressText(wipeProgressPercentage * 100);
                }
            }
            else
            {
                // Completion is reached only on a physics step where the towel is still touching,
                // since this branch sits inside the contact check.
                uiParentObj.SetActive(false);
                squeakyParticles.Play();
                sparkleAudioSource.Play();
                isWiped = true;
                StartCoroutine(ActivateFingerplaceSurfaceCoroutine());
            }
        }
    }


    private void OnCollisionEnter(Collision collision)
    {
        if (collision.rigidbody && collision.rigidbody.gameObject.IsTaggedAs("PaperTowel"))
        {
            // Contact counts only for a towel whose SprayableSurface has already been sprayed; a
            // dry towel is ignored.
            if(collision.rigidbody.GetComponent<SprayableSurface>().hasBeenSprayed)
            {
                if (!firstPaperTowelTouch)
                {
                    uiParentObj.SetActive(true);
                    firstPaperTowelTouch = true;
                }
                paperTowelBody = collision.rigidbody;
                isTouchingPaperTowel = true;
            }
        }
    }

    private void OnCollisionExit(Collision collision)
    {
        // Any PaperTowel-tagged body leaving clears the cached towel, whether or not it was
        // sprayed.
        if (collision.rigidbody && collision.rigidbody.gameObject.IsTaggedAs("PaperTowel"))
        {
            paperTowelBody = null;
            isTouchingPaperTowel = false;
        }
    }
    private void SetWipeProgressText(float percentage)
    {
        // The cast truncates the value, so 45.6 is shown as "45%".
        wipeProgressText.text = string.Format("Wipe Progress {0}%", (int)percentage);
    }

    void PlayRandomSqueakSound()
    {
        int randomIndex = Random.Range(0, paperTowelSqueaks.Length);
        paperTowelSqueakAudioSource.pitch = Random.Range(0.7f, 1.3f);
        paperTowelSqueakAudioSource.PlayOneShot(paperTowelSqueaks[randomIndex]);
    }

    IEnumerator ActivateFingerplaceSurfaceCoroutine()
    {
        // The fingerprint surface appears 3 s after the wipe completes.
        yield return new WaitForSeconds(3);
        fingerprintPlaceSurface.gameObject.SetActive(true);
    }

}
