using System;
using UnityEngine;

namespace Pelvotia
{
    /// <summary>
    /// Represents a bubble wire socket of any type.
    /// </summary>
    public interface ISocket
    {
        /// <summary>
        /// Projects the direction onto the socket's local XY plane and scales it to the collider
        /// radius, so wires attach on the rim of the sphere facing the other end rather than at its
        /// centre.
        /// </summary>
        public Vector3 GetAttachPosition(Vector3 dir)
        {
            var trans = GetSocketTransform();

            // If this is zero, then it's not a sphere collider and we just need the transform position.
            var radius = GetSocketRadius();
            // A zero radius is the signal for "no sphere collider", so the transform position is
            // used as is.
            if (radius == 0) return trans.position;
            
            var local = trans.InverseTransformDirection(dir);
            // Removing the local Z component keeps the attach point on the socket's face; if dir
            // is parallel to local forward the projection is zero and normalizing it yields a zero
            // vector, giving the centre.
            var circle = Vector3.ProjectOnPlane(local.normalized, Vector3.forward);
            var globalCircle = circle.normalized * radius;

            return trans.TransformPoint(globalCircle);
        }
        
        /// <summary>
        /// Gets the number of wires currently connected to this socket.
        /// </summary>
        /// <returns>The number of connected wires, or 0 if none.</returns>
        public sealed int GetWireCount()
        {
            // Senders are looked up in the forward map and receivers in the reverse map; a socket
            // without a resolvable id/index pair, or with no entry, counts as zero wires.
            int GetCount(ISocket socket, LoopDictionary<WireIntMap.Socket, LoopSet<WireIntMap.Socket>> wires)
            {
                if (!socket.GetStruct(out var structId)) return 0;
                return !wires.TryGetValue(structId, out var wireSockets) ? 0 : wireSockets?.Count ?? 0;
            }

            // A socket that is neither ISender nor IReceiver always reports zero wires.
            return this switch
            {
                ISender sender => GetCount(sender, WiringManager.Connections.ForwardConnections),
                IReceiver receiver => GetCount(receiver, WiringManager.Connections.ReverseConnections),
                _ => 0
            };
        }

        /// <summary>
        /// Gets id/index pair socket struct.
        /// </summary>
        /// <returns>True if both the view id and index were found.</returns>
        public sealed bool GetStruct(out WireIntMap.Socket socketStruct)
        {
            var socketViewId = GetSocketViewId(out var id);
            var socketIndex = GetSocketIndex(out var index);

            // Both parts must resolve; on failure the out value is a default struct and must not
            // be used as a key.
            if (!socketViewId || !socketIndex)
            {
                socketStruct = new WireIntMap.Socket();
                return false;
            }
            
            socketStruct = new WireIntMap.Socket(id, index);
            return true;
        }

        /// <summary>
        /// Gets the Photon view ID if the the managing node object.
        /// </summary>
        /// <param name="id">The view ID.</param>
        /// <returns>True if id found.</returns>
        bool GetSocketViewId(out int id);

        /// <summary>
        /// Gets the data type of this socket.
        /// </summary>
        /// <returns>The socket type.</returns>
        Type GetSocketType();

        /// <summary>
        /// Gets the index of this socket to its managing node.
        /// </summary>
        /// <param name="index">The index as an Int32.</param>
        /// <returns>True if index found.</returns>
        bool GetSocketIndex(out int index);

        /// <summary>
        /// Gets the transform of this socket.
        /// </summary>
        /// <returns>The socket transform.</returns>
        Transform GetSocketTransform();

        /// <summary>
        /// Gets the radius of the sphere collider associated with this socket.
        /// </summary>
        /// <returns>The collider radius.</returns>
        float GetSocketRadius();

        /// <summary>
        /// Signals to the Socket that it's been connected to a Wire.
        /// </summary>
        void OnSocketConnected();

        /// <summary>
        /// Signals to the Socket that it's been disconnected from a Wire.
        /// </summary>
        void OnSocketDisconnected();

        /// <summary>
        /// Returns whether the local player owns this socket.
        /// </summary>
        bool IsMine();

        (string key, string fallbackName) GetKeyAndFallbackName();

    }
}
