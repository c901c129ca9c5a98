/*
 * Declares shared PUN enums and callback contracts. The enums set how view ownership may change,
 * how much PUN logs, how a view's state is synchronized, and which connect method was used. The
 * interfaces cover view owner, controller and pre-destroy notifications, a pluggable prefab pool,
 * per-view serialization, and a callback on network instantiation.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;


namespace Photon.Pun
{
    public enum OwnershipOption
    {
        Fixed,
        Takeover,
        Request
    }
}


namespace Photon.Pun
{
    /// <summary>
    /// The level of information that PUN provides within the Debug Console.
    /// </summary>
    /// <remarks>
    /// Set this value in PhotonServerSettings per build. Some messages of higher LogLevels might come in high rate.
    /// </remarks>
    public enum PunLogLevel { ErrorsOnly, Informational, Full }
}

namespace Photon.Pun
{
    /// <summary>
    /// PhotonTransformView reads UnreliableOnChange to decide whether an unchanged transform keeps
    /// its old send timestamp.
    /// </summary>
    public enum ViewSynchronization { Off, ReliableDeltaCompressed, Unreliable, UnreliableOnChange }
}

namespace Photon.Pun
{
    public interface IOnPhotonViewOwnerChange : IPhotonViewCallback
    {
        void OnOwnerChange(Photon.Realtime.Player newOwner, Photon.Realtime.Player previousOwner);
    }

    public interface IOnPhotonViewControllerChange : IPhotonViewCallback
    {
        void OnControllerChange(Photon.Realtime.Player newController, Photon.Realtime.Player previousController);
    }

    public interface IOnPhotonViewPreNetDestroy : IPhotonViewCallback
    {
        void OnPreNetDestroy(PhotonView rootView);
    }
}

namespace Photon.Pun
{
    public interface IPunPrefabPool
    {
        void ResetPool();
        Dictionary<string, GameObject> GetResourceCache();
        GameObject Instantiate(string prefabId, Vector3 position, Quaternion rotation);
        void Destroy(GameObject gameObject);
         void RegisterPrefab(string prefabID, GameObject prefab);
     }
}

namespace Photon.Pun
{
    /// <summary>
    /// PhotonTransformView implements this. One method both writes and reads, branching on
    /// stream.IsWriting, so the write and read orders must match value for value.
    /// </summary>
    public interface IPunObservable
    {
        void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info);
    }
}

namespace Photon.Pun
{
    public interface IPunInstantiateMagicCallback
    {
        void OnPhotonInstantiate(PhotonMessageInfo info);
    }
}

namespace Photon.Pun
{
    public enum ConnectMethod { NotCalled, ConnectToMaster, ConnectToRegion, ConnectToBest }
}
