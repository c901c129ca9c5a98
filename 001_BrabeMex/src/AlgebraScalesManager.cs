/*
 * Scene-wide hub for the algebra scales, reached through a lazily found singleton. It keeps the
 * list of active scale objects, a static per-name registry of weights and instances, the
 * significant-figure setting with its display and formatter string, and a flag limiting spawn and
 * destroy to the host. The view owner streams the flag and the sig-fig count; the master client
 * claims ownership when a module is joined and sends the flag to newly arrived players by
 * Telegram. It also registers collection prefabs with Photon's prefab pool.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using TMPro;
using UnityEngine;

public class AlgebraScalesManager : VXRLCallbacksPun, IPunObservable
{
    [SerializeField] private int maxSignifigantFigures = 5;
    
    private static AlgebraScalesManager _instance;

    /// <summary>
    /// Falls back to a scene search when read before this manager's Awake has stored itself.
    /// </summary>
    public static AlgebraScalesManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = FindFirstObjectByType<AlgebraScalesManager>();
            }

            return _instance;
        }
    }

    private List<AlgebraScaleObject> objects = new List<AlgebraScaleObject>();

    public class ScaleObjectData
    {
        public float weight;
        public bool weightIsKnown;
        public List<AlgebraScaleObject> instances = new List<AlgebraScaleObject>();

        public ScaleObjectData(float _weight, bool _weightIsKnown, AlgebraScaleObject creator)
        {
            weight = _weight;
            weightIsKnown = _weightIsKnown;
            instances.Add(creator);
        }

        public void SetWeightIsKnown(bool isKnown)
        {
            weightIsKnown = isKnown;
        }
    }

    /// <summary>
    /// Static, so entries outlive any one manager and scene, and each object name maps to one
    /// shared entry.
    /// </summary>
    public static Dictionary<string,ScaleObjectData> scaleObjectData = new Dictionary<string, ScaleObjectData>();

    public List<AlgebraScale> playgroundScales = new List<AlgebraScale>();
    
    public void SetObjectWeightKnown(string objName, bool isKnown)
    {
        scaleObjectData[objName].SetWeightIsKnown(isKnown);
        OnObjectDataChange?.Invoke();
    }

    [HideInInspector]
    public string sigFigFormatter;
    public int significantFigures = 0;
    public System.Action<int> OnSigFigChange;
    public System.Action OnObjectDataChange;

    [SerializeField]
    private int count;

    [SerializeField]
    private TextMeshProUGUI tmpSigFig;

    public System.Action<bool> OnOnlyHostCanSpawnAndDestroyChange;
    [SerializeField]
    private bool _onlyHostCanSpawnAndDestroy;

    public ObjectCollection collection;

    private void Awake()
    {
        _instance = this;

        // The join may have happened before this object existed, so the join handling is run
        // directly here.
        if (PhotonNetwork.InRoom)
        {
            OnJoinedRoom();
        }

        LoadPool();
    }

    public void LazyRegister()
    {
        // Binds the Telegram message sent by OnPlayerEnteredRoom to SyncValuesRPC, which applies
        // the received host-only flag.
        Telegram.Register("syncAlgebraScaleSettings", photonView, new System.Action<bool>(SyncValuesRPC));
    }

    public bool OnlyHostCanSpawnAndDestroy
    {
        get => _onlyHostCanSpawnAndDestroy;
    }

    public void SetOnlyHostCanSpawnAndDestroy(bool val)
    {
        _onlyHostCanSpawnAndDestroy = val;
        OnOnlyHostCanSpawnAndDestroyChange?.Invoke(_onlyHostCanSpawnAndDestroy);
    }

    public void ToggleOnlyHostCanSpawnAndDestroy()
    {
        // Flips the flag without raising OnOnlyHostCanSpawnAndDestroyChange; other clients receive
        // it through the stream and raise the event there.
        _onlyHostCanSpawnAndDestroy = !_onlyHostCanSpawnAndDestroy;
    }

    public void Subscribe(AlgebraScaleObject obj)
    {
        // Duplicates are ignored, so count moves one-for-one with the list.
        if (objects.Contains(obj)) return;

        objects.Add(obj);
        count++;
    }

    public void Unsubscribe(AlgebraScaleObject obj)
    {
        if (!objects.Contains(obj)) return;

        objects.Remove(obj);
        count--;
    }

    public override void OnEnable()
    {
        base.OnEnable();
        tmpSigFig.text = significantFigures.ToString();
        UpdateSigFig();

        // Runs again after the call in Awake on first enable, so each prefab is registered twice.
        LoadPool();
    }

    public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
    {
        if (stream.IsWriting)
        {
            stream.SendNext(_onlyHostCanSpawnAndDestroy);
            stream.SendNext(significantFigures);
        }
        else
        {
            bool receivedOnlyHost = (bool) stream.ReceiveNext();

            // Received values call the setter or UpdateSigFig only when they differ, so listeners
            // fire on change rather than on every update.
            if (receivedOnlyHost != _onlyHostCanSpawnAndDestroy)
            {
                SetOnlyHostCanSpawnAndDestroy(receivedOnlyHost);
            }

            int receivedSigFig = (int) stream.ReceiveNext();

            if (receivedSigFig != significantFigures)
            {
                significantFigures = receivedSigFig;
                UpdateSigFig();
            }
        }
    }

    private void SyncValuesRPC(bool __onlyHostCanSpawnAndDestroy)
    {
        SetOnlyHostCanSpawnAndDestroy(__onlyHostCanSpawnAndDestroy);
    }

    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        if (PhotonNetwork.IsMasterClient && !photonView.IsMine)
        {
            photonView.RequestOwnership();
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // New players get the flag from the master client directly instead of waiting for the
            // next serialized update.
            photonView.SendTelegram("syncAlgebraScaleSettings", newPlayer,_onlyHostCanSpawnAndDestroy);
        }
    }

    public void IncrementSigFig()
    {
        // Capped at maxSignifigantFigures (5 by default), while DecrementSigFig stops at 0;
        // UpdateSigFig runs even at a limit, refreshing the display.
        if (significantFigures + 1 <= maxSignifigantFigures)
        {
            significantFigures++;
        }

        UpdateSigFig();
    }

    public void DecrementSigFig()
    {
        if (significantFigures - 1 >= 0)
        {
            significantFigures--;
        }

        UpdateSigFig();
    }

    private void UpdateSigFig()
    {
        tmpSigFig.text = significantFigures.ToString();

        sigFigFormatter = "";
        // Adds one '0' per figure, so 3 gives "000".
        for (int i = 0; i < significantFigures; i++)
        {
            sigFigFormatter += "0";
        }

        OnSigFigChange?.Invoke(significantFigures);
    }

    public void LoadPool()
    {
        foreach (GameObject prefab in collection.collection.prefabs)
        {
            PhotonNetwork.PrefabPool.RegisterPrefab(prefab.name, prefab);
        }
    }
}
