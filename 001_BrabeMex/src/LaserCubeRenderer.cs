/*
 * Draws the edges of a cubic voxel grid as still green particles written straight into the
 * attached particle system. LateUpdate rebuilds them whenever gridSize or spacing changes, using
 * the settings Awake applied.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class LaserCubeRenderer : MonoBehaviour {
    public int gridSize  = 8;                 // voxels per side
    public  float spacing = 0.15f;            // distance between voxels

    ParticleSystem ps;
    ParticleSystem.Particle[] particles;

    int   lastGridSize;
    float lastSpacing;

    // ---------- init ----------
    void Awake()
    {
        ps = GetComponent<ParticleSystem>();

        var main           = ps.main;
        main.simulationSpace = ParticleSystemSimulationSpace.Local;
        main.loop           = false;
        main.playOnAwake    = false;
        main.maxParticles   = 10000;      // plenty
    }

    // ------------- rebuild when size changes -------------
    void LateUpdate()
    {
        // lastGridSize starts at zero, so the first frame builds the grid; the spacing check
        // allows a small tolerance so tiny float drift does not trigger a rebuild.
        if (gridSize != lastGridSize || Mathf.Abs(spacing - lastSpacing) > 1e-4f)
        {
            GenerateParticles();
            lastGridSize = gridSize;
            lastSpacing  = spacing;
        }
    }

    // ------------- the magic part -------------
    void GenerateParticles()
    {
        ps.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

        int total = gridSize * gridSize * gridSize;
        if (particles == null || particles.Length != total)
            particles = new ParticleSystem.Particle[total];

        int count = 0;
        // Centres the grid on the local origin: with gridSize 8 and spacing 0.15, each axis runs
        // from -0.525 to 0.525.
        Vector3 offset = (-Vector3.one*(gridSize-1)*spacing)*0.5f;

        for (int x=0; x<gridSize; ++x)
        for (int y=0; y<gridSize; ++y)
        for (int z=0; z<gridSize; ++z)
        {
            // voxel on the frame if it lies on ≥2 axes min/max
            int edgeHits = 0;
            if (x==0 || x==gridSize-1) edgeHits++;
            if (y==0 || y==gridSize-1) edgeHits++;
            if (z==0 || z==gridSize-1) edgeHits++;

            // A voxel on at least two boundary planes lies on a cube edge; for gridSize 8 this
            // keeps 8 corners plus 12 edges of 6 voxels, 80 of 512.
            if (edgeHits >= 2)
            {
                var p = new ParticleSystem.Particle();
                p.position       = new Vector3(x,y,z) * spacing + offset;
                p.startColor     = Color.green;
                p.startSize      = ps.main.startSize.constant;
                // Infinite lifetime keeps particles alive until the next rebuild clears them.
                p.startLifetime  = Mathf.Infinity;
                p.remainingLifetime = Mathf.Infinity;

                particles[count++] = p;
            }
        }

        ps.SetParticles(particles, count);
        ps.Play();
    }
}
