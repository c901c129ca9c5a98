/*
 * Spawns a replacement whenever a piece leaves this object's trigger volume, so that pieces taken
 * from the tray are restocked. Start zeroes a counter per prefab name, builds the map from piece
 * and letter type to prefab name, and registers every prefab under that name. On trigger exit, the
 * piece's type picks a rule, and its counter is checked against the piece's spawn limit and then
 * raised. Only the master client then waits one second and network-instantiates the copy at the
 * departed piece's stored spawn pose. Each piece can set this off once.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections;
using Autohand;
using System.Collections.Generic;
using NaughtyAttributes;
using System;

/// <summary>
/// Used to spawn the pieces of the Feynman diagram
/// </summary>
public class FeynmanSpawner : MonoBehaviourPun
{
    #region Variables

    #region Prefabs
    [Header("Prefabs")]
    [SerializeField] protected GameObject smallArrowPrefab;
    [SerializeField] protected GameObject largeArrowPrefab;
    [SerializeField] protected GameObject gluonSpiralPrefab;
    [SerializeField] protected GameObject photonSquigglePrefab;
    [SerializeField] protected GameObject timeLetterPrefab;
    [SerializeField] protected GameObject quarkLetterPrefab;
    [SerializeField] protected GameObject positronLetterPrefab;
    [SerializeField] protected GameObject photonLetterPrefab;
    [SerializeField] protected GameObject gluonLetterPrefab;
    [SerializeField] protected GameObject electronLetterPrefab;
    [SerializeField] protected GameObject antiquarkLetterPrefab;
    #endregion
    #region FeynmanSpawnerRewrite
    /// <summary>
    /// Keyed by prefab name and raised on every client that sees the exit, master or not, so each
    /// client keeps its own tally.
    /// </summary>
    private Dictionary<string, int> spawnCounts = new Dictionary<string, int>();

    /// <summary>
    /// Used as a dictionary key with default struct equality, so both fields must match; non-letter
    /// pieces use a null letter.
    /// </summary>
    private struct SpawnRuleKey
    {
        public FeynmanPieceTypes PieceType { get; private set; }
        public FeynmanLetterTypes? LetterType { get; private set; }

        public SpawnRuleKey(FeynmanPieceTypes pieceType, FeynmanLetterTypes? letterType = null)
        {
            PieceType = pieceType;
            LetterType = letterType;
        }
    }

    /// <summary>
    /// Each entry gives the prefab name registered in RegisterPrefabs and the action that bumps
    /// that name's counter.
    /// </summary>
    private Dictionary<SpawnRuleKey, (string prefabName, Action action)> spawnRules;

    
    #endregion

    #endregion

    #region Lifecycle Methods
    /// <summary>
    /// Prefabs must be registered before SpawnCoroutine can instantiate them by name.
    /// </summary>
    private void Start()
    {
        InitializeSpawnCounts();
        InitializeSpawnRules();
        RegisterPrefabs();
    }

    private void InitializeSpawnCounts()
    {
        // A name missing here would make the counter lookups in the rule actions and in
        // OnTriggerExit throw KeyNotFoundException.
        spawnCounts["SmallArrow"] = 0;
        spawnCounts["LargeArrow"] = 0;
        spawnCounts["GluonSpiral"] = 0;
        spawnCounts["PhotonSquiggle"] = 0;
        spawnCounts["TimeLetter"] = 0;
        spawnCounts["QuarkLetter"] = 0;
        spawnCounts["PositronLetter"] = 0;
        spawnCounts["PhotonLetter"] = 0;
        spawnCounts["GluonLetter"] = 0;
        spawnCounts["ElectronLetter"] = 0;
        spawnCounts["AntiquarkLetter"] = 0;
    }

    private void InitializeSpawnRules()
    {
        // Example: a ParticleLetters piece with letter Quark maps to "QuarkLetter", while a
        // SmallArrows piece maps to "SmallArrow" whatever its letterType holds.
        spawnRules = new Dictionary<SpawnRuleKey, (string, Action)>
        {
            // Arrows & Squiggles (No Letter Needed)
            { new SpawnRuleKey(FeynmanPieceTypes.SmallArrows), ("SmallArrow", () => spawnCounts["SmallArrow"]++) },
            { new SpawnRuleKey(FeynmanPieceTypes.TimeArrow), ("LargeArrow", () => spawnCounts["LargeArrow"]++) },
            { new SpawnRuleKey(FeynmanPieceTypes.GluonSpiral), ("GluonSpiral", () => spawnCounts["GluonSpiral"]++) },
            { new SpawnRuleKey(FeynmanPieceTypes.PhotonSquiggle), ("PhotonSquiggle", () => spawnCounts["PhotonSquiggle"]++) },

            // Particle Letters (Letter Depends)
            { new SpawnRuleKey(FeynmanPieceTypes.ParticleLetters, FeynmanLetterTypes.Time), ("TimeLetter", () => spawnCounts["TimeLetter"]++) },
            { new SpawnRuleKey(FeynmanPieceTypes.ParticleLetters, FeynmanLetterTypes.Quark), ("QuarkLetter", () => spawnCounts["QuarkLetter"]++) },
            { new SpawnRuleKey(FeynmanPieceTypes.ParticleLetters, FeynmanLetterTypes.Positron), ("PositronLetter", () => spawnCounts["PositronLetter"]++) },
            { new SpawnRuleKey(FeynmanPieceTypes.ParticleLetters, FeynmanLetterTypes.Photon), ("PhotonLetter", () => spawnCounts["PhotonLetter"]++) },
            { new SpawnRuleKey(FeynmanPieceTypes.ParticleLetters, FeynmanLetterTypes.Gluon), ("GluonLetter", () => spawnCounts["GluonLetter"]++) },
            { new SpawnRuleKey(FeynmanPieceTypes.ParticleLetters, FeynmanLetterTypes.Electron), ("ElectronLetter", () => spawnCounts["ElectronLetter"]++) },
            { new SpawnRuleKey(FeynmanPieceTypes.ParticleLetters, FeynmanLetterTypes.Antiquark), ("AntiquarkLetter", () => spawnCounts["AntiquarkLetter"]++) }
        };
    }

    /// <summary>
    /// These names must match the ones in spawnRules, because those strings are passed to
    /// PhotonNetwork.Instantiate.
    /// </summary>
    private void RegisterPrefabs()
    {
        var prefabDict = new Dictionary<string, GameObject>
        {
            { "SmallArrow", smallArrowPrefab },
            { "LargeArrow", largeArrowPrefab },
            { "GluonSpiral", gluonSpiralPrefab },
            { "PhotonSquiggle", photonSquigglePrefab },
            { "TimeLetter", timeLetterPrefab },
            { "QuarkLetter", quarkLetterPrefab },
            { "PositronLetter", positronLetterPrefab },
            { "PhotonLetter", photonLetterPrefab },
            { "GluonLetter", gluonLetterPrefab },
            { "ElectronLetter", electronLetterPrefab },
            { "AntiquarkLetter", antiquarkLetterPrefab }
        };

        foreach (var kvp in prefabDict)
        {
            PhotonNetwork.PrefabPool.RegisterPrefab(kvp.Key, kvp.Value);
        }
    }
    #endregion

    #region Spawning Methods
    /// <summary>
    /// Goes through attachedRigidbody so a child collider still finds the piece; a collider without
    /// a rigidbody gives a null piece and is ignored.
    /// </summary>
    private void OnTriggerExit(Collider other) // Check when the parent pieces are put into a slot or that thier spawn limit has been reached. If not, spawn a ne one.
    {
        FeynmanPiece piece = other.attachedRigidbody?.GetComponent<FeynmanPiece>();

        // Prevent multiple spawns from the same particle
        if (piece == null || piece.hasBeenUsedToSpawnOtherPiece) return;

        // Set before the rule lookup, so even a piece with no rule, or one over its limit, never
        // triggers again.
        piece.hasBeenUsedToSpawnOtherPiece = true; // Mark as processed

        // The letter only matters for ParticleLetters; for every other type it is null, matching
        // the keys built in InitializeSpawnRules.
        var key = new SpawnRuleKey(piece.pieceType, piece.pieceType == FeynmanPieceTypes.ParticleLetters ? piece.letterType : (FeynmanLetterTypes?)null);

        if (spawnRules.TryGetValue(key, out var spawnRule))
        {
            var (prefabName, incrementCountAction) = spawnRule;

            // Ensure spawn limit is not exceeded
            if (spawnCounts[prefabName] < piece.SpawnLimit)
            {
                // The counter rises on every client so the limits stay in step, even though only
                // the master instantiates.
                incrementCountAction.Invoke();

                // Ensure only the master client spawns the new piece
                if (PhotonNetwork.IsMasterClient)
                {
                    // Uses the pose recorded in the piece's Awake, so the copy appears where the
                    // original first stood, not where it left the volume.
                    StartCoroutine(SpawnCoroutine(prefabName, piece.spawnPosition, piece.spawnRotation));
                }
            }
        }
    }

    private IEnumerator SpawnCoroutine(string prefabName, Vector3 setSpawnPos, Quaternion setSpawnRot)
    {
        // Small delay to ensure stability before spawning
        yield return new WaitForSeconds(1f);

        // The networked instantiate makes the new piece appear on all clients; the returned object
        // is not used further.
        GameObject obj = PhotonNetwork.Instantiate(prefabName, setSpawnPos, setSpawnRot);
    }
    #endregion
}
