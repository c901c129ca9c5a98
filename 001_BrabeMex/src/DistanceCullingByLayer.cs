/*
 * Sets per-layer cull distances on this camera by pairing layers[i] with distances[i]. Culling is
 * spherical, and unlisted layers keep 0, which uses the camera's far plane.
 */
using System.Collections.Generic;
using NaughtyAttributes;
using UnityEngine;

public class DistanceCullingByLayer : MonoBehaviour
{
    public List<int> layers;
    public List<float> distances;
    public Camera cam;

    private void Awake()
    {
        cam = GetComponent<Camera>();
        SetDistances();
    }

    [Button("SetDistances")]
    public void SetDistances()
    {
        // One slot per Unity layer, so every listed layer must be between 0 and 31.
        float[] distances = new float[32];

        for(int i = 0; i < layers.Count; i++)
        {
            distances[layers[i]] = this.distances[i];
        }

        cam.layerCullDistances = distances;
        cam.layerCullSpherical = true;
    }
}
