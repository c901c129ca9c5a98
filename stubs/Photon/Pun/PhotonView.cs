// Stands in for Photon.Pun.PhotonView: a networked object's ID, owner and controller, its RPCs and its ownership changes, on this machine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public class PhotonView : MonoBehaviour
    {
        int viewId;
        int ownerActorNr;
        readonly List<IPhotonViewCallback> viewCallbacks = new List<IPhotonViewCallback>();

        public OwnershipOption OwnershipTransfer = OwnershipOption.Fixed;
        public ViewSynchronization Synchronization = ViewSynchronization.UnreliableOnChange;

        public object[] InstantiationData { get; internal set; }

        // The components whose OnPhotonSerializeView the view calls (found on its GameObject).
        internal readonly List<Component> ObservedComponents = new List<Component>();

        // Finds the IPunObservable components of this GameObject; with sync, the list is found again even when it already holds some.
        public void FindObservables(bool sync = false)
        {
            if (!sync && ObservedComponents.Count > 0) return;
            ObservedComponents.Clear();
            foreach (var c in GetComponents<Component>()) if (c is IPunObservable) ObservedComponents.Add(c);
        }

        // Setting an ID from zero registers the view under it and zero unregisters it; a change between two IDs leaves the lookup as it was.
        public int ViewID
        {
            get { return viewId; }
            set
            {
                if (value == viewId) return;
                if (viewId == 0) { viewId = value; PhotonNetwork.RegisterView(this); }
                else if (value == 0) { PhotonNetwork.UnregisterView(this, viewId); viewId = 0; }
                else viewId = value;
            }
        }

        // The owning actor; 0 for a room object, which the master client controls.
        public int OwnerActorNr { get { return ownerActorNr; } internal set { ownerActorNr = value; } }

        // The actor that instantiated the view (its ID is that actor's block of IDs); 0 for a room object.
        public int CreatorActorNr { get { return viewId / PhotonNetwork.MAX_VIEW_IDS; } }
        public Player Owner { get { return FindActor(ownerActorNr); } }
        public Player Controller { get { return ownerActorNr != 0 ? Owner : PhotonNetwork.MasterClient; } }
        public bool IsMine { get { return ownerActorNr != 0 ? ownerActorNr == PhotonNetwork.LocalPlayer.ActorNumber : PhotonNetwork.IsMasterClient; } }
        public bool AmOwner { get { return ownerActorNr != 0 && ownerActorNr == PhotonNetwork.LocalPlayer.ActorNumber; } }
        public bool AmController { get { return IsMine; } }

        static Player FindActor(int actorNr)
        {
            if (actorNr == 0) return null;
            if (actorNr == PhotonNetwork.LocalPlayer.ActorNumber) return PhotonNetwork.LocalPlayer;
            return PhotonNetwork.CurrentRoom != null ? PhotonNetwork.CurrentRoom.GetPlayer(actorNr) : null;
        }

        void OnDestroy() { if (viewId != 0) PhotonNetwork.UnregisterView(this, viewId); }

        public static PhotonView Find(int viewID) { return PhotonNetwork.GetPhotonView(viewID); }
        internal static PhotonView Get(Component component) { return component != null ? component.GetComponentInParent<PhotonView>(true) : null; }

        // ---- RPCs ----
        public void RPC(string methodName, RpcTarget target, params object[] parameters) { PhotonNetwork.RPC(this, methodName, target, null, parameters); }
        public void RPC(string methodName, Player targetPlayer, params object[] parameters) { PhotonNetwork.RPC(this, methodName, RpcTarget.All, targetPlayer, parameters); }

        // Calls the [PunRPC] methods of that name on this GameObject's components whose parameters take the arguments (a last PhotonMessageInfo gets the info).
        internal void ExecuteRpc(string methodName, object[] parameters, PhotonMessageInfo info)
        {
            parameters = parameters ?? new object[0];
            bool found = false;
            foreach (var component in GetComponents<MonoBehaviour>())
            {
                for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                {
                    foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (m.Name != methodName || !m.IsDefined(typeof(PunRPC), true)) continue;
                        object[] args = Arguments(m.GetParameters(), parameters, info);
                        if (args == null) continue;
                        found = true;
                        try { m.Invoke(component, args); }
                        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                    }
                }
            }
            if (!found)
                Debug.LogError("PhotonView with ID " + viewId + " has no (non-static) method \"" + methodName + "\" marked with the [PunRPC] attribute that takes the arguments: "
                    + string.Join(", ", parameters.Select(p => p == null ? "null" : p.GetType().Name)));
        }

        static object[] Arguments(ParameterInfo[] ps, object[] parameters, PhotonMessageInfo info)
        {
            bool withInfo = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo);
            int n = withInfo ? ps.Length - 1 : ps.Length;
            if (n != parameters.Length) return null;
            var args = new object[ps.Length];
            for (int i = 0; i < n; i++)
            {
                Type pt = ps[i].ParameterType;
                object a = parameters[i];
                if (a == null ? pt.IsValueType && Nullable.GetUnderlyingType(pt) == null : !pt.IsInstanceOfType(a)) return null;
                args[i] = a;
            }
            if (withInfo) args[n] = info;
            return args;
        }

        // ---- ownership ----
        public void TransferOwnership(Player newOwner) { TransferOwnership(newOwner != null ? newOwner.ActorNumber : 0); }

        // The new owner takes the view at once; the view's owner/controller callbacks and the IPunOwnershipCallbacks targets hear of it.
        public void TransferOwnership(int newOwnerId)
        {
            if (newOwnerId == ownerActorNr) return;
            Player previousOwner = Owner, previousController = Controller;
            ownerActorNr = newOwnerId;
            Player newOwner = Owner, newController = Controller;
            foreach (var c in viewCallbacks.OfType<IOnPhotonViewOwnerChange>().ToArray()) c.OnOwnerChange(newOwner, previousOwner);
            if (newController != previousController)
                foreach (var c in viewCallbacks.OfType<IOnPhotonViewControllerChange>().ToArray()) c.OnControllerChange(newController, previousController);
            PhotonNetwork.Callbacks.Now<IPunOwnershipCallbacks>(t => t.OnOwnershipTransfered(this, previousOwner));
        }

        // Takeover gives the view to this client; Request asks its controller, who answers only when on this machine; Fixed never changes hands.
        public void RequestOwnership()
        {
            if (OwnershipTransfer == OwnershipOption.Takeover) TransferOwnership(PhotonNetwork.LocalPlayer);
            else if (OwnershipTransfer == OwnershipOption.Request && IsMine)
                PhotonNetwork.Callbacks.Now<IPunOwnershipCallbacks>(t => t.OnOwnershipRequest(this, PhotonNetwork.LocalPlayer));
        }

        // ---- view callbacks ----
        public void AddCallbackTarget(IPhotonViewCallback obj) { if (obj != null && !viewCallbacks.Contains(obj)) viewCallbacks.Add(obj); }
        public void RemoveCallbackTarget(IPhotonViewCallback obj) { viewCallbacks.Remove(obj); }

        internal void RaisePreNetDestroy(PhotonView rootView)
        {
            foreach (var c in viewCallbacks.OfType<IOnPhotonViewPreNetDestroy>().ToArray())
            {
                try { c.OnPreNetDestroy(rootView); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }
    }
}
