/*
 * Applies one selectable transform operation at a time to a spawnable object. It can read or write
 * position, Euler rotation or uniform scale. It can also keep one object attached to another at a
 * fixed offset. Get modes compute a value when the output socket is asked. Set modes act when the
 * set flow fires, and they write only if this peer owns the target. Connect mode toggles a
 * networked connected flag. While the flag is on, Update places the connectee at the connector's
 * transform plus the offsets every frame. The endpoints and offsets used for this are cached and
 * cleared whenever the inputs, the mode or the connection state change.
 */
using CreatorSpace;
using UnityEngine;
using UnityEngine.Events;

namespace Pelvotia
{
    public class TransformOpNode : AbstractMultiOpNode
    {
        public float scaleMin;
        public float scaleMax;
        public FlowInputSocket set;
        public FlowInputSocket connect;
        public FlowInputSocket disconnect;
        public FlowInputSocket toggle;
        public FlowOutputSocket onSet;
        public FlowOutputSocket onConnect;
        public FlowOutputSocket onDisconnect;
        public SpawnableInputSocket obIn;
        public SpawnableInputSocket objToConnectTo;
        public VectorInputSocket posIn;
        public VectorInputSocket rotIn;
        public VectorInputSocket offsetIn;
        public VectorInputSocket offsetInRot;
        public VectorOutputSocket posOut;
        public VectorOutputSocket rotOut;
        public NumberInputSocket scaleIn;
        public NumberOutputSocket scaleOut;

        /// <summary>
        /// Shared connection state. It changes through the "set_is_connected" message, or through
        /// the late-join message for a joining peer.
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// Set when either endpoint is missing. It stops Update from retrying every frame until
        /// ClearConnectCache resets it.
        /// </summary>
        private bool _awaitingSocketUpdate;

        private SelectionBubble _cachedConnector;
        private SelectionBubble _cachedConnectee;
        /// <summary>
        /// Nullable so that null means not read yet. Offsets are read once per cache cycle, so
        /// later changes to the offset values take effect only after the cache is cleared.
        /// </summary>
        private Vector3? _cachedPosOffset;
        private Vector3? _cachedRotOffset;
        protected override void Start()
        {
            base.Start();
            // All three getters route through DoOperation, which uses the function registered for
            // the current mode.
            posOut.onAsked.AddListener(DoOperation);
            rotOut.onAsked.AddListener(DoOperation);
            scaleOut.onAsked.AddListener(DoOperation);
            // Rewiring these sockets changes which objects or offset are used, so the cached
            // values are dropped.
            obIn.SocketConnected += ClearConnectCache;
            obIn.SocketDisconnected += ClearConnectCache;
            objToConnectTo.SocketConnected += ClearConnectCache;
            objToConnectTo.SocketDisconnected += ClearConnectCache;
            offsetIn.SocketConnected += ClearConnectCache;
            offsetIn.SocketDisconnected += ClearConnectCache;
        }

        protected override void RegisterOperations()
        {
            // Pos
            AddOperation("pelvotia_op_transform_op_get_pos", "get_pos", (SelectionBubble s) => s?.transform.position ?? Vector3.zero, 0, obIn, posOut);
            // Set modes register no function. Their work is done in DoSet when the set flow fires,
            // and DoSet switches on the mode key.
            AddOperation("pelvotia_op_transform_op_set_pos", "set_pos", null, 1, new IReceiver[] { set, posIn, obIn }, onSet);
            
            // Rot
            AddOperation("pelvotia_op_transform_op_get_rot", "get_rot", (SelectionBubble s) => s?.transform.eulerAngles ?? Vector3.zero, 0, obIn, rotOut);
            AddOperation("pelvotia_op_transform_op_set_rot", "set_rot", null, 1, new IReceiver[] { set, rotIn, obIn }, onSet);
            
            // Scale
            AddOperation("pelvotia_op_transform_op_get_scl", "get_scl", (SelectionBubble s) => s?.Spawnable?.transform.localScale.x ?? 1, 0, obIn, scaleOut);
            AddOperation("pelvotia_op_transform_op_set_scl", "set_scl", null, 1, new IReceiver[] { set, scaleIn, obIn }, onSet);
            
            // Connect
            AddOperation("pelvotia_op_transform_op_connect", "connect", null, 1, new IReceiver[] { connect, disconnect, toggle, obIn, objToConnectTo, offsetIn, offsetInRot }, new ISender[] { onConnect, onDisconnect });

            set.onFlow.AddListener(DoSet);
            connect.onFlow.AddListener(() => ToggleConnect(true));
            disconnect.onFlow.AddListener(() => ToggleConnect(false));
            // Uses the local flag to decide the direction. The actual change still goes through
            // ToggleConnect's network message.
            toggle.onFlow.AddListener(() => ToggleConnect(!_isConnected));
        }

        private void DoSet()
        {
            var bubble = obIn.GetSocketValue();

            // Without a connected object that has a Spawnable, nothing is written and onSet does
            // not flow.
            if (!bubble || !bubble.Spawnable) return;
            
            switch (ModeKey)
            {
                case "set_pos":
                    var pos = posIn.GetSocketValue();
                    if (bubble.HasOwnership())
                    {
                        bubble.transform.position = pos;
                    }
                    // onSet flows even when this peer does not own the target and nothing was
                    // written.
                    onSet.Flow();
                    break;
                case "set_rot":
                    var euler = rotIn.GetSocketValue();
                    if (bubble.HasOwnership())
                    {
                        bubble.transform.eulerAngles = euler;
                    }
                    onSet.Flow();
                    break;
                case "set_scl":
                    var scale = (float)scaleIn.GetSocketValue();
                    if (bubble.HasOwnership())
                    {
                        // The input is clamped into the inspector range and applied to all three
                        // axes. With scaleMin 0.5 and scaleMax 4, an input of 10 gives a local
                        // scale of (4, 4, 4).
                        var clamped = Mathf.Clamp(scale, scaleMin, scaleMax);
                        var scaleVec = Vector3.one;
                        scaleVec.x = clamped;
                        scaleVec.y = clamped;
                        scaleVec.z = clamped;
                        bubble.Spawnable.transform.localScale = scaleVec;
                    }
                    onSet.Flow();
                    break;
            }
        }
        
        private void ToggleConnect(bool connected)
        {
            // Connect flows are ignored in every mode except connect.
            if (ModeKey != "connect") return;
            // Only the owner of this node's bubble broadcasts a change. SetIsConnected then
            // applies it on each receiving peer.
            if (Bubble.HasOwnership())
            {
                Peer.Send(BubbleTarget.ALL, "set_is_connected", connected);
            }
        }

        protected override void OnOpChange()
        {
            ClearConnectCache();
        }

        private void ClearConnectCache()
        {
            _cachedConnectee = null;
            _cachedConnector = null;
            _cachedPosOffset = null;
            _cachedRotOffset = null;
            _awaitingSocketUpdate = false;
        }
        
        private void Update()
        {
            // Does nothing unless connect mode is active, the flag is on, and the endpoints were
            // not found missing earlier.
            if (ModeKey != "connect" || !_isConnected || _awaitingSocketUpdate) return;
            if (!_cachedConnector) _cachedConnector = objToConnectTo.GetSocketValue();
            if (!_cachedConnectee) _cachedConnectee = obIn.GetSocketValue();
            if (_cachedPosOffset == null) _cachedPosOffset = offsetIn.GetSocketValue();
            if (_cachedRotOffset == null) _cachedRotOffset = offsetInRot.GetSocketValue();

            if (!_cachedConnectee || !_cachedConnector || !_cachedConnectee.Spawnable || !_cachedConnector.Spawnable)
            {
                _awaitingSocketUpdate = true;
                return;
            }
            // Only the peer that owns the connectee moves it.
            if (_cachedConnectee.HasOwnership())
            {
                // TransformPoint reads the offset in the connector's local space, so the offset
                // follows its rotation and scale. With the connector at the origin, unrotated and
                // at scale 1, an offset of (0, 1, 0) places the connectee at (0, 1, 0).
                var posToSet = _cachedConnector.transform.TransformPoint(_cachedPosOffset.Value);
                // Applies the connector's rotation first and then the Euler offset, so the offset
                // rotation is relative to the connector.
                var rotToSet = _cachedConnector.transform.rotation * Quaternion.Euler(_cachedRotOffset.Value);

                _cachedConnectee.transform.SetPositionAndRotation(posToSet, rotToSet);
            }
        }

        #region STREAMING

        public override void RegisterMessages()
        {
            base.RegisterMessages();
            Peer.RegisterMessage("set_is_connected", new System.Action<bool>(SetIsConnected));
            Peer.RegisterMessage("set_is_connected_late_join", new System.Action<bool>(LateJoinRPC));
        }
        
        protected override void HandleLateJoin(int newPlayer)
        {
            base.HandleLateJoin(newPlayer);
            // Sends the current flag only to the joining player, so its connect state starts in
            // step.
            Peer.Send(newPlayer, "set_is_connected_late_join", _isConnected);
        }

        private void LateJoinRPC(bool toSet)
        {
            // Only sets the flag. It does not clear the cache or fire onConnect or onDisconnect,
            // so joining does not replay the connect event.
            _isConnected = toSet;
        }
        
        private void SetIsConnected(bool toSet)
        {
            _isConnected = toSet;
            // The cache is cleared so the next Update reads the endpoints and offsets again.
            ClearConnectCache();
            if (_isConnected)
            {
                onConnect.Flow();
            } else
            {
                onDisconnect.Flow();
            }
        }
        #endregion
    }
}
