/*
 * Drives a staged teleport between a birthing room and a play location using a fading sphere, a
 * warp particle effect, music and ambient audio. TeleportToPlayLocation or TeleportToBirthingRoom
 * set the respawn point and ambient audio, then ActivateTeleportEvent starts the music and one
 * coroutine. The coroutine fades the sphere to black, runs the warp for eight seconds, moves the
 * player through TeleportPlayer, fades to white, waits, and fades to clear. It then raises
 * OnTeleportComplete and disables the area left behind, and RespawnPlayer later reuses
 * currentRespawnPos.
 */
using System.Collections;
using Gasimo.Subtitles;
using NaughtyAttributes;
using UnityEngine;

public class FertilizationLocationManager : MonoBehaviour
{
    public delegate void OnTeleportCompleteDelegate();
    /// <summary>
    /// Raised once per finished teleport sequence, after the sphere is back to transparent black
    /// and before the old area's parent is disabled.
    /// </summary>
    public OnTeleportCompleteDelegate OnTeleportComplete;
    [SerializeField] private SubtitleController subtitleController;

    [SerializeField] private float fadeDuration = 2.0f;
    [SerializeField] private GameObject darkSphere;
    [SerializeField] private ParticleSystem warpSpeedParticle;

    [Header("Audio")]
    [SerializeField] private AudioSource teleportSoundEffect;
    [SerializeField] private AudioSource teleportMusic;
    [SerializeField] private AudioSource birthingRoomAmbient;
    [SerializeField] private AudioSource reproductiveAmbient;


    [SerializeField] private Transform playLocationSpawnTransform;
    [SerializeField] private Transform birthingRoomSpawnTransform;

    [SerializeField] private GameObject playLocationParentObj;
    [SerializeField] private GameObject birthingRoomParentObj;

    /// <summary>
    /// Cached in Start; stays null when the sphere has no Renderer, which turns SetDarkSphereAlpha
    /// into a no-op.
    /// </summary>
    private Material darkSphereMaterial;

    /// <summary>
    /// Where RespawnPlayer sends the player; starts at the birthing room and is switched by the two
    /// Teleport methods before their sequence begins, so a respawn during the transition already
    /// lands at the new target.
    /// </summary>
    [HideInInspector] public Transform currentRespawnPos;

    [Button("Test Teleport")]
    private void TestTeleport()
    {
        // Runs the sequence without touching currentRespawnPos or the ambient audio, unlike
        // TeleportToPlayLocation.
        ActivateTeleportEvent(FertilizationTeleportTarget.PlayLocation);
    }

    private void Start()
    {
        // Get the material from the dark sphere's renderer
        Renderer renderer = darkSphere.GetComponent<Renderer>();
        if (renderer != null)
        {
            // Renderer.material gives this renderer its own material instance, so fades don't
            // change the shared asset; the renderer.material reads in SetDarkSphereColor return
            // this same instance.
            darkSphereMaterial = renderer.material;

        }

        currentRespawnPos = birthingRoomSpawnTransform;
    }

    public void TeleportToPlayLocation()
    {
        currentRespawnPos = playLocationSpawnTransform;
        birthingRoomAmbient.Stop();
        subtitleController.StopCurrentSubtitle();

        // Add to lab report
        LabReport.Instance.AddWithTimeStamp("Player consumed the shrinking pill and is en route to the female reproductive system.");

        ActivateTeleportEvent(FertilizationTeleportTarget.PlayLocation);
    }

    public void TeleportToBirthingRoom()
    {
        currentRespawnPos = birthingRoomSpawnTransform;
        birthingRoomAmbient.Play();

        ActivateTeleportEvent(FertilizationTeleportTarget.BirthingRoom);
    }

    public void ActivateTeleportEvent(FertilizationTeleportTarget teleportTarget)
    {
        teleportMusic.Play();
        StartCoroutine(ActivateTeleportVisualsCoroutine(teleportTarget));
    }

    IEnumerator ActivateTeleportVisualsCoroutine(FertilizationTeleportTarget teleportTarget)
    {
        SetDarkSphereColor(Color.black);
        SetDarkSphereAlpha(0.0f);
        darkSphere.SetActive(true);

        // Fade to black
        float elapsedTime = 0.0f;
        // With the default fadeDuration of 2 the whole sequence takes about 2 + 8 + 2 + 2 + 2 = 16
        // seconds; a fadeDuration of 0 skips all three fade loops.
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            float alpha = Mathf.Lerp(0, 1, elapsedTime / fadeDuration);
            SetDarkSphereAlpha(alpha);
            yield return null;
        }

        // Ensure the alpha is fully updated
        SetDarkSphereAlpha(1.0f);

        // Start the warp speed particle effect and audio
        warpSpeedParticle.Play();
        teleportSoundEffect.Play();

        // Delay for 8 seconds during the warp effect
        yield return new WaitForSeconds(8f);

        // Teleport the player
        TeleportPlayer(teleportTarget);

        // Stop the particle effect and audio
        warpSpeedParticle.Stop();
        teleportSoundEffect.Stop();

        // Fade to white
        elapsedTime = 0.0f;
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            // Only RGB changes here; alpha stays at 1 from the fade to black, so the opaque sphere
            // turns from black to white.
            Color color = Color.Lerp(Color.black, Color.white, elapsedTime / fadeDuration);
            SetDarkSphereColor(color);
            yield return null;
        }

        // This method only ever turns fog on.
        if(teleportTarget == FertilizationTeleportTarget.PlayLocation)
        {
            // Fade on the fog
            RenderSettings.fog = true;
        }

        // Delay before fading back
        yield return new WaitForSeconds(2f);

        // Fade back to transparent
        elapsedTime = 0.0f;
        while (elapsedTime < fadeDuration)
        {
            elapsedTime += Time.deltaTime;
            // The color is still white at this point, so the sphere fades out from white.
            float alpha = Mathf.Lerp(1, 0, elapsedTime / fadeDuration);
            SetDarkSphereAlpha(alpha);
            yield return null;
        }

        // Ensure the alpha is fully updated
        SetDarkSphereColor(Color.black);
        SetDarkSphereAlpha(0.0f);

        // Invoke delegate to indicate teleport has finished
        OnTeleportComplete?.Invoke();

        // Only the area just left is disabled; the target's parent was enabled in TeleportPlayer
        // while the sphere was opaque.
        if(teleportTarget == FertilizationTeleportTarget.PlayLocation)
        {
            birthingRoomParentObj.SetActive(false);
        }
        else
        {
            playLocationParentObj.SetActive(false);
        }
    }

    private IEnumerator TeleportPlayerCoroutine(Transform endTransform)
    {
        // Teleport player using local player manager
        LocalPlayerManager.GetInstance.ManualTeleportPlayer(endTransform.position, endTransform.rotation);
        yield return null;
    }

    private void SetDarkSphereAlpha(float alpha)
    {
        if (darkSphereMaterial != null)
        {
            Color color = darkSphereMaterial.color;
            color.a = alpha;
            darkSphereMaterial.color = color;
        }
    }

    private void SetDarkSphereColor(Color color)
    {
        // Keeps the current alpha and replaces only RGB, so color and alpha can be animated
        // independently.
        if (darkSphere.TryGetComponent(out Renderer renderer))
        {
            // Set the color
            Color currentColor = renderer.material.color;
            currentColor.r = color.r;
            currentColor.g = color.g;
            currentColor.b = color.b;
            renderer.material.color = currentColor;
        }
    }

    public void RespawnPlayer()
    {
        StartCoroutine(TeleportPlayerCoroutine(currentRespawnPos));
    }

    private void TeleportPlayer(FertilizationTeleportTarget teleportTarget)
    {
        // Each branch enables the target area's parent, swaps which ambient source plays, and
        // hands that source to the subtitle controller before moving the player.
        if (teleportTarget == FertilizationTeleportTarget.BirthingRoom)
        {
            birthingRoomParentObj.SetActive(true);
            reproductiveAmbient.Stop();
            birthingRoomAmbient.Play();
            subtitleController.SetCurrentMusicSource(birthingRoomAmbient);
            subtitleController.PlayMusicSource();
            StartCoroutine(TeleportPlayerCoroutine(birthingRoomSpawnTransform));
        }
        else
        {
            reproductiveAmbient.Play();
            birthingRoomAmbient.Stop();
            subtitleController.SetCurrentMusicSource(reproductiveAmbient);
            subtitleController.PlayMusicSource();
            playLocationParentObj.SetActive(true);
            StartCoroutine(TeleportPlayerCoroutine(playLocationSpawnTransform));
        }
    }
}
