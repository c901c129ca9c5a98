/*
 * Tracks which distinct fingerprint meshes, taken from each DustableFingerprintSurface in the
 * scene, are still uncollected. Once the last one is collected, it completes the module objective
 * titled "Dust and collect all unique fingerprints". The set is filled on construction and can be
 * rebuilt with RefreshFromScene. Collecting removes a mesh, so surfaces that share a mesh count
 * only once.
 */
using System.Collections.Generic;
using UnityEngine;

public sealed class FingerprintCompletion {
    public static FingerprintCompletion Instance { get; set; }

    /// <summary>
    /// The HashSet removes duplicates: five surfaces using two meshes give a RemainingCount of 2.
    /// </summary>
    readonly HashSet<Mesh> remainingUniqueMeshes = new HashSet<Mesh>();

    bool initialized;

    public int RemainingCount {
        get {
            EnsureInitialized();
            return remainingUniqueMeshes.Count;
        }
    }

    public FingerprintCompletion() {
        InitializeFromScene();
    }

    #region Classlib
    void EnsureInitialized() {
        if (initialized) {
            return;
        }

        InitializeFromScene();
    }

    void InitializeFromScene() {
        remainingUniqueMeshes.Clear();

        DustableFingerprintSurface[] surfaces =
            Object.FindObjectsByType<DustableFingerprintSurface>(FindObjectsSortMode.None);

        for (int i = 0; i < surfaces.Length; i++) {
            DustableFingerprintSurface surface = surfaces[i];
            if (surface.originalFingerprintMesh == null) {
                continue;
            }

            remainingUniqueMeshes.Add(surface.originalFingerprintMesh);
        }

        initialized = true;
    }

    public void RefreshFromScene() {
        initialized = false;
        InitializeFromScene();
    }

    public void CollectFingerprint(Mesh fingerprintMesh) {
        EnsureInitialized();

        Debug.LogError("incoming mesh: " + (fingerprintMesh != null ? fingerprintMesh.name : "null"));
        foreach (Mesh m in remainingUniqueMeshes) {
            Debug.LogError(m.name + "\n");
        }

        if (fingerprintMesh == null) {
            Debug.LogError("Fingerprint mesh was null!");
            return;
        }

        // An unknown or already-collected mesh returns here, so repeated collection cannot
        // complete the objective twice. Only the removal that empties the set continues.
        if (!remainingUniqueMeshes.Remove(fingerprintMesh)) {
            return;
        }

        if (remainingUniqueMeshes.Count != 0) {
            return;
        }

        int completionObjectiveIndex = 0;

        bool validModuleCompletion = VXRLModuleCompletion.Instance != null;
        // The && short-circuit avoids calling into a null Instance.
        bool validObjective = validModuleCompletion && VXRLModuleCompletion.Instance.TryGetObjectiveIndexWithTitle(
            "Dust and collect all unique fingerprints", out completionObjectiveIndex);

        if (!validModuleCompletion || !validObjective) {
            Debug.LogError("Couldn't find completion objective index!");
            return;
        }

        VXRLModuleCompletion.CompleteObjective(completionObjectiveIndex);

    }
    #endregion
}
