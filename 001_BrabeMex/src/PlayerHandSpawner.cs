/*
 * Lets a player point a hand to place a networked object. SetSpawnable picks what to make and
 * starts a timer. While the timer runs, Update places a preview where the pointing hand aims and
 * colours it by whether the spot is free. When the timer finishes, TrySpawn instantiates the
 * object through Photon at the last previewed spot, and the pending choice is cleared.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;

public class PlayerHandSpawner : MonoBehaviour
{
    [SerializeField] Timer timer;
    [SerializeField] LayerMask boxMask;
    [SerializeField] ParticleSystem spawnEffect;
    [SerializeField] ParticleSystem successfulSpawnEffect;
    [SerializeField] ParticleSystem muzzleFlare;
    [SerializeField] MeshRenderer previewMesh;
    [SerializeField] MeshFilter previewFilter;
    [SerializeField] Material valid;
    [SerializeField] Material invalid;
    [SerializeField] float delay;
    [SerializeField] bool overrideHandPose;
    public HandEnum spawnHand;

    /// <summary>
    /// Holds one slot, enough to tell whether anything overlaps the preview box.
    /// </summary>
    readonly Collider[] _results = new Collider[1];
    object[] _data;
    /// <summary>
    /// Set by SetSpawnable and read nowhere in this class.
    /// </summary>
    Permissions _additional;
    Spawnable _toMake;
    bool _validPosition;
    Vector3 _spawnPos;
    PlayerPoseProvider _pose;

    void Start()
    {
        _pose = GetComponent<PlayerPoseProvider>();

        Transform muzzleFlareTransform, spawnFlareTransform, previewTransform;
        {
            muzzleFlareTransform = spawnEffect.transform;
            // Both particle effects are moved under the right hand at its origin with unit scale,
            // so they play at the hand.
            muzzleFlareTransform.SetParent(_pose.RightHand);
            muzzleFlareTransform.localPosition = Vector3.zero;
            muzzleFlareTransform.localScale = Vector3.one;
        }

        {
            spawnFlareTransform = muzzleFlare.transform;
            spawnFlareTransform.SetParent(_pose.RightHand);
            spawnFlareTransform.localPosition = Vector3.zero;
            spawnFlareTransform.localScale = Vector3.one;
        }

        {
            previewTransform = previewMesh.transform;
            // The preview is detached to the scene root so it can sit at a world position
            // independent of the player rig.
            previewTransform.SetParent(null);
            previewTransform.localScale = Vector3.one;
        }
    }

    private void OnEnable()
    {
        timer.OnTimerStarted += spawnEffect.Play;
        timer.OnTimerFinished += spawnEffect.Stop;
        // Multicast delegates run in subscription order, so TrySpawn still sees _toMake before the
        // next handler nulls it.
        timer.OnTimerFinished += TrySpawn;
        timer.OnTimerFinished += () => _toMake = null; //kind of sketch
    }

    private void OnDisable()
    {
        // This removes every delegate on both timer events, not only the ones OnEnable added.
        foreach (var action in timer.OnTimerStarted.GetInvocationList())
        {
            timer.OnTimerStarted -= action as System.Action;
        }
        foreach (var action in timer.OnTimerFinished.GetInvocationList())
        {
            timer.OnTimerFinished -= action as System.Action;
        }
    }

    void Update()
    {
        if (previewMesh)
        {
            // The preview is hidden every frame and shown again only when the checks below pass.
            previewMesh.enabled = false;
        }

        // Runs only with a running timer and a chosen spawnable, and with a pointing hand unless
        // overrideHandPose is set.
        if (!timer.TimerIsRunning || !_toMake || !overrideHandPose && _pose.GetPlayerHandPose(spawnHand) != HandPose.POINT)
        {
            return;
        }

        var raycast = _pose.GetPlayerPointLocation(spawnHand);
        previewMesh.enabled = true;
        var previewBounds = previewMesh.bounds;
        if (raycast.collider)
        {
            // The preview is lifted by its half-height plus 0.02 so it rests just above the hit
            // surface: with extents.y 0.25 its centre sits 0.27 above the point.
            _spawnPos = raycast.point + Vector3.up * (previewBounds.extents.y + 0.02f);
        }
        else
        {
            // With no hit, the spot is placed along the pointing direction at the pose provider's
            // length from the fingertip.
            _spawnPos = _pose.GetPlayerPointDirection(spawnHand) * _pose.GetLength() + _pose.GetFingerPos(spawnHand);
        }

        int results = Physics.OverlapBoxNonAlloc(_spawnPos, previewBounds.extents, _results, Quaternion.identity, boxMask);
        // The spot is valid only when no collider on boxMask overlaps the preview's box.
        _validPosition = results == 0;

        var previewMeshTransform = previewMesh.transform;
        previewMeshTransform.position = _spawnPos;
        previewMeshTransform.localScale = _toMake.meshScale;
        previewMesh.material = _validPosition ? valid : invalid;
    }

    void TrySpawn()
    {
        // This uses the validity from the last Update, and again requires a pointing hand unless
        // overridden.
        if (!_validPosition || (!overrideHandPose && _pose.GetPlayerHandPose(spawnHand) != HandPose.POINT || !_toMake))
        {
            return;
        }

        muzzleFlare.Play();
        successfulSpawnEffect.Play();
        previewMesh.enabled = false;
        // This path matches the "folder/name" key RoomSpawnList registers with the Photon prefab
        // pool.
        var path = _toMake.folder + "/" + _toMake.toCreate.name;
        if (_data != null)
        {
            // The replication data is passed only when SetSpawnable supplied some.
            GameObject test = PhotonNetwork.Instantiate(path, _spawnPos, Quaternion.identity, 0, _data);
        }
        else
        {
            GameObject test = PhotonNetwork.Instantiate(path, _spawnPos, Quaternion.identity, 0);
        }
        
        // Clearing the data keeps it from riding along on a later spawn that passes none.
        _data = null;
    }

    public void SetSpawnable(Spawnable toMake, Permissions additionalPerms = Permissions.NONE, object[] data = null)
    {
        _toMake = toMake;
        previewFilter.mesh = _toMake.toRender;
        // Starting the timer raises OnTimerStarted, which plays spawnEffect, and begins the
        // countdown to TrySpawn.
        timer.StartTimer(delay);
        _data = data;
        _additional = additionalPerms;
    }

    public void SetSpawnable(string toMake, Permissions additionalPerms = Permissions.NONE, object[] data = null)
    {
        // The name must be a key in RoomSpawnList.list, which uses the prefab's name; an unknown
        // name throws KeyNotFoundException.
        SetSpawnable(RoomSpawnList.list[toMake], additionalPerms, data);
    }
}
