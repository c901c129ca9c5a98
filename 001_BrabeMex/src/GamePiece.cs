/*
 * Switches a board piece between an idle state and a placed state. Placing shows the rotate
 * button, swaps in the alternative material and activates the laser, which becomes visible with a
 * sound after a short delay. Removing undoes each of those steps.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GamePiece : MonoBehaviour
{
    Material defaultMaterial;
    MeshRenderer meshRenderer;
    [SerializeField] private GameObject rotateButton;
    [SerializeField] private int rotateAngle;
    [SerializeField] private Material alternativeMaterial;
    [SerializeField] private GameObject laser;
    [SerializeField] private AudioSource laserActivateAudio;
    // Start is called before the first frame update
    void Start()
    {
        meshRenderer = GetComponent<MeshRenderer>();
        // Cached so that RemoveObject can restore the original look after placeObject has swapped
        // the material.
        defaultMaterial = meshRenderer.material;
        // The laser starts transparent, so it only shows once ActivateLaser raises _Opacity to 1.
        laser.GetComponent<LineRenderer>().material.SetFloat("_Opacity", 0);
    }

    public void placeObject()
    {
        rotateButton.SetActive(true);
        meshRenderer.material = alternativeMaterial;
        laser.SetActive(true);

        StartCoroutine(ActivateLaser());
    }

    public void RemoveObject()
    {
        rotateButton.SetActive(false);
        meshRenderer.material = defaultMaterial;
        laser.SetActive(false);

        StartCoroutine(DeactivateLaser());
    }

    public void RotateGamePiece()
    {
        // Turns a fixed 45 degrees about the piece's own up axis on each call.
        transform.Rotate(Vector3.up, 45);
    }

    private IEnumerator ActivateLaser()
    {
        yield return new WaitForSeconds(0.1f);
        laserActivateAudio.Play();
        laser.GetComponent<LineRenderer>().material.SetFloat("_Opacity", 1);
    }

    private IEnumerator DeactivateLaser()
    {
        yield return new WaitForSeconds(0.1f);
        laser.GetComponent<LineRenderer>().material.SetFloat("_Opacity", 0);
    }
}
