/*
 * Builds a node that switches between several named operations. Subclasses register their
 * operations through AddOperation inside RegisterOperations, which SetOp calls once on its first
 * use. The chosen operation decides which sockets are active, the node label, the icon material
 * and the documentation text. The context menu gets one dropdown entry per operation, plus a text
 * panel when docs exist. ModeKey holds the current operation's key, and that key is what gets
 * streamed and sent to late joiners, so peers restore the mode by key. DoOperation reads the input
 * sockets, calls the operation's delegate and writes the results to the output sockets.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrabeMex.Utils;

namespace Pelvotia
{
    public abstract class AbstractMultiOpNode : AbstractNode, ITMPDropdownReceiver, ITextMeshReceiver
    {
        // Operation Storage
        private class Operation
        {
            /// <summary>
            /// Null for operations that only switch which sockets are shown; Invoke then does
            /// nothing.
            /// </summary>
            private readonly Delegate _operation;
            internal string TranslationKey { get; }
            internal VXRLTranslation LabelTranslation { get; }
            internal string Key { get; }
            internal int OpIndex { get; }
            internal NodeFormat NodeFormat { get; }

            /// <summary>
            /// Only value sockets go into these lists, kept in the order given. Flow sockets are
            /// skipped, so the list positions line up with the delegate's parameters and with the
            /// items of its returned array.
            /// </summary>
            readonly List<IValue> _input = new();
            readonly List<IValue> _output = new();

            /// <summary>
            /// Every non-null socket of this operation, flow sockets included; UpdateSockets shows
            /// exactly these sockets and hides all others.
            /// </summary>
            internal readonly HashSet<ISocket> Sockets = new();
        
            /// <summary>
            /// Checks the delegate against the sockets: the parameter count must equal the number
            /// of value inputs, zero value outputs require a void return, and more than one
            /// requires an array return. Each parameter type must also equal its socket's type. Any
            /// mismatch throws ArgumentException.
            /// </summary>
            internal Operation(int index, string translationKey, string key, NodeFormat nodeFormat, Delegate operation, IReceiver[] inputs, ISender[] outputs)
            {
                NodeFormat = nodeFormat;
                // A null delegate may come with no sockets at all. A non-null delegate needs both
                // arrays to be non-empty, although their entries may still be null.
                if (operation != null && (inputs == null || inputs.Length == 0 || outputs == null || outputs.Length == 0))
                    throw new ArgumentException("Operation must have at least one input and one output unless the operation is null");
                _operation = operation;
                if (inputs is {Length: > 0})
                    foreach (var input in inputs)
                    {
                        if (input == null) continue;
                        Sockets.Add(input);
                        if (input.GetSocketType() == typeof(IFlow)) continue;
                        _input.Add(input as IValue ?? throw new ArgumentException("All non flow sockets must implement IValue"));
                    }
                if (outputs is {Length: > 0})
                    foreach (var output in outputs)
                    {
                        if (output == null) continue;
                        Sockets.Add(output);
                        if (output.GetSocketType() == typeof(IFlow)) continue;
                        _output.Add(output as IValue ?? throw new ArgumentException("All non flow sockets must implement IValue"));
                    }

                if (operation != null)
                {
                    var opInfo = operation.Method;
                    var opParameters = opInfo.GetParameters().Select(pInfo => pInfo.ParameterType).ToArray();
                    var returnType = opInfo.ReturnType;
                    if (opParameters.Length != _input.Count) throw new ArgumentException("Operation must have the same number of input parameters and input sockets");
                    var numOutputs = _output.Count;
                    switch (numOutputs) {
                        // Only the zero-output case is checked for its return type; a single
                        // output accepts any return type and receives it as-is.
                        case <= 1 and >= 0 when numOutputs == 0 && returnType != typeof(void):
                            throw new ArgumentException("Operation with no outputs must return void");
                        case > 1 when !returnType.IsArray:
                            throw new ArgumentException("Operation with multiple outputs must return an array");
                    }
                    for (var i = 0; i < opParameters.Length; i ++)
                    {
                        // Socket types are read from the raw inputs array at the parameter's
                        // index, so value inputs must come first in that array, before any flow or
                        // null entry.
                        var inType = inputs![i].GetSocketType();
                        if (opParameters[i] != inType) throw new ArgumentException("Operation input parameters must match input socket types");
                    }
                }
                TranslationKey = translationKey;
                LabelTranslation = new VXRLTranslation(translationKey);
                Key = key;
                OpIndex = index;
            }

            /// <summary>
            /// Reads each value input with Get, in order, and calls the delegate by reflection.
            /// With one output, that output receives the whole return value. With several outputs,
            /// each receives the returned list's item at its own position; for example, two outputs
            /// and a returned int[] {3, 4} set output 0 to 3 and output 1 to 4.
            /// </summary>
            internal void Invoke()
            {
                if (_operation == null) return;
                // Get Params
                var inputParams = new object[_input.Count];
                for (var i = 0; i < _input.Count; i ++)
                    inputParams[i] = _input[i].Get();

                // Invoke Operation
                var outputParams = _operation.DynamicInvoke(inputParams);

                // Assign Values
                // A void operation (flow outputs only) has no values to assign.
                if (_output.Count == 0) return;
                if (_output.Count == 1)
                {
                    _output[0].Set(outputParams);
                    return;
                }

                // If the list has fewer items than there are outputs, the remaining outputs keep
                // their previous values.
                if (outputParams is not IList list)
                    throw new InvalidOperationException("Unable to resolve return format for operation");
                for (var i = 0; i < list.Count; i++)
                {
                    var output = list[i];
                    _output[i].Set(output);
                }
            }
        }
        
        // Member vars
        private readonly LoopDictionary<string, Operation> _operations = new();
        /// <summary>
        /// Reused for the node label; UpdateNodeLabel rebinds its callback on each call, and
        /// OnDestroy clears it.
        /// </summary>
        private readonly VXRLTranslation _nodeLabelTranslation = new();
        /// <summary>
        /// Reused for the documentation text, so each mode change only swaps its key.
        /// </summary>
        private readonly VXRLTranslation _docTranslation = new();
        public BrabeMexContextMenuProvider menu;
        public SocketLayoutGroup inputGroup;
        public SocketLayoutGroup outputGroup;
        public MeshRenderer icon;
        public TMPBaker text;

        /// <summary>
        /// Indexed by AddOperation's formatIndex. An index outside the array leaves the operation
        /// without a format, and selecting that operation then leaves the icon unchanged.
        /// </summary>
        [SerializeField] private NodeFormat[] formatPalette;

        public OpNodeDocAsset docs;

        /// <summary>
        /// Stays false until SetOp first runs. That first call registers the operations and builds
        /// the menu, and ModeKey is null before it.
        /// </summary>
        private bool _registered;
        private TMP_Text _docText;
        private TMP_Dropdown _dropdown;
        /// <summary>
        /// Key of the active operation. It is null until the first SetOp call, so DoOperation and
        /// UpdateSockets depend on that call having run.
        /// </summary>
        protected string ModeKey { get; private set; }

        protected abstract void RegisterOperations();

        // Op builder
        protected void AddOperation(string translationKey, string key, Delegate operation = null, int formatIndex = -1, IReceiver input = null, ISender outs = null)
        {
            // A single socket is wrapped into a one-element array; if that socket is null, the
            // array holds null, which Operation skips.
            AddOperation(translationKey, key, operation, formatIndex, new []{input}, new []{outs});
        }
        protected void AddOperation(string translationKey, string key, Delegate operation = null, int formatIndex = -1, IReceiver[] inputs = null, ISender outs = null)
        {
            AddOperation(translationKey, key, operation, formatIndex, inputs, new []{outs});
        }
        protected void AddOperation(string translationKey, string key, Delegate operation = null, int formatIndex = -1, IReceiver input = null, ISender[] outs = null)
        {
            AddOperation(translationKey, key, operation, formatIndex, new []{input}, outs);
        }
        /// <summary>
        /// These typed Func overloads give lambdas a target type, then cast to Delegate and forward
        /// to the general overload.
        /// </summary>
        protected void AddOperation<TResult>(string translationKey, string key, Func<TResult> operation, int formatIndex, IReceiver input, ISender outs) =>
            AddOperation(translationKey, key, (Delegate)operation, formatIndex, input, outs);
        protected void AddOperation<T, TResult>(string translationKey, string key, Func<T, TResult> operation, int formatIndex, IReceiver input, ISender outs) =>
            AddOperation(translationKey, key, (Delegate)operation, formatIndex, input, outs);
        /// <summary>
        /// All overloads end here. The operation's position in _operations becomes its OpIndex,
        /// which is also its dropdown option index, because options are added in the same order.
        /// </summary>
        protected void AddOperation(string translationKey, string key, Delegate operation = null, int formatIndex = -1, IReceiver[] inputs = null, ISender[] outs = null)
        {
            NodeFormat format = null;
            if (formatPalette is {Length: > 0} && formatIndex >= 0 && formatIndex < formatPalette.Length)
                format = formatPalette[formatIndex];
            
            _operations.Add(key, new Operation(_operations.Count, translationKey, key, format, operation, inputs, outs));
        }

        /// <summary>
        /// Runs the active operation with the current values of its input sockets.
        /// </summary>
        protected void DoOperation()
        {
            _operations[ModeKey].Invoke();
        }

        /// <summary>
        /// Maps a key back to its position. Null, empty or unknown keys fall back to 0, so an
        /// unrecognized mode received from the network selects the first operation.
        /// </summary>
        protected int GetOpIndex(string opKey)
        {
            if (_operations == null || string.IsNullOrEmpty(opKey)) return 0;
            return _operations.TryGetValue(opKey, out var op) ? op.OpIndex : 0;
        }

        /// <summary>
        /// Keeps the dropdown for later label refreshes. The current mode is shown without firing
        /// the change event, which would otherwise call SetOperation.
        /// </summary>
        public void RegisterDropdown(TMP_Dropdown dropdown, int num)
        {
            _dropdown = dropdown;
            dropdown.SetValueWithoutNotify(GetOpIndex(ModeKey));
        }

        /// <summary>
        /// Handles dropdown changes. A non-owner first takes ownership of the bubble; if the bubble
        /// is locked, the choice is ignored and the mode stays as it was.
        /// </summary>
        public void SetOperation(int op)
        {
            if (!Peer.IsOwner())
            {
                if (Peer.GetBubble().IsLocked)
                {
                    return;
                }
                
                Peer.GetBubble().MakeMeOwner();
            }
            
            SetOp(op);
        }

        /// <summary>
        /// Called when the menu builds its text element, so the current mode's docs appear
        /// immediately.
        /// </summary>
        public void RegisterTextMesh(TextMeshProUGUI textMesh, int num)
        {
            _docText = textMesh;
            UpdateDocText();
        }

        /// <summary>
        /// Toggles each socket in both layout groups so that exactly the active operation's sockets
        /// are shown. A group's layout is rebuilt only if one of its sockets changed.
        /// </summary>
        private void UpdateSockets()
        {
            bool changedInput = false, changedOutput = false;
            var enabledSockets = _operations[ModeKey].Sockets;
            foreach (var socket in inputGroup.sockets)
            {
                if (!socket.gameObject.activeSelf)
                {
                    if (!enabledSockets.Contains(socket)) continue;
                    socket.gameObject.SetActive(true);
                    changedInput = true;
                    continue;
                }
                if (enabledSockets.Contains(socket)) continue;
                socket.gameObject.SetActive(false);
                changedInput = true;
            }

            foreach (var socket in outputGroup.sockets)
            {
                if (!socket.gameObject.activeSelf)
                {
                    if (!enabledSockets.Contains(socket)) continue;
                    socket.gameObject.SetActive(true);
                    changedOutput = true;
                    continue;
                }
                if (enabledSockets.Contains(socket)) continue;
                socket.gameObject.SetActive(false);
                changedOutput = true;
            }

            if (changedInput) inputGroup.UpdateGroup();
            if (changedOutput) outputGroup.UpdateGroup();
        }

        /// <summary>
        /// Does nothing until a text mesh has been registered. A mode without a doc key shows the
        /// shared null-doc text instead.
        /// </summary>
        private void UpdateDocText()
        {
            if (!_docText) return;
            
            string key = docs != null ? docs.GetTranslationKey(ModeKey) : null;
            if (string.IsNullOrEmpty(key))
            {
                VXRLTranslationHandler.TranslateImmediate(_docText, new VXRLTranslation("pelvotia_op_null_doc"));
            }
            else
            {
                _docTranslation.Mode = VXRLTranslationMode.Key;
                _docTranslation.Key = key;
                VXRLTranslationHandler.TranslateImmediate(_docText, _docTranslation);
            }
        
            // Resize dropdown menu after the doc has been translated so the dropdown gets adjusted to the correct size
            LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform) menu.GetMenu().GetRoot());
        }

        /// <summary>
        /// The key is written rather than the index, and the reader maps it back through
        /// GetOpIndex.
        /// </summary>
        public override object[] StreamWrite()
        {
            return new object[] {ModeKey};
        }

        /// <summary>
        /// Unknown or missing keys select the first operation through GetOpIndex.
        /// </summary>
        public override void StreamRead(object[] data)
        {
            if (data == null || data.Length <= 0) return;
            var mode = (string)data[0];
            SetOp(GetOpIndex(mode));
        }

        public override void RegisterMessages()
        {
            base.RegisterMessages();
            // Pairs with HandleLateJoin, which sends the current ModeKey to a joining player under
            // this message name.
            Peer.RegisterMessage("root_late_join", new Action<string>(LateJoinRPC));
        }

        private void LateJoinRPC(string initialMode)
        {
            SetOp(GetOpIndex(initialMode));
        }

        /// <summary>
        /// Reapplies the current mode whenever visibility is refreshed. The first time this runs,
        /// from the base Start, ModeKey is still null, so GetOpIndex returns 0 and SetOp does the
        /// one-time registration.
        /// </summary>
        protected override void UpdateVisibility()
        {
            base.UpdateVisibility();
            SetOp(GetOpIndex(ModeKey));
        }

        /// <summary>
        /// Closes the menu when this client loses ownership of this node's own bubble.
        /// </summary>
        protected override void OnBubbleOwnershipChange(CreatorSpace.SelectionBubble bubble)
        {
            base.OnBubbleOwnershipChange(bubble);
            if (bubble != Bubble) return;
            if (!bubble.HasOwnership())
            {
                menu.ForceCloseMenu();
            }
        }

        protected override void HandleLateJoin(int newPlayer)
        {
            base.HandleLateJoin(newPlayer);
            // Only the master client subscribes to player joins, so only the master sends this
            // message.
            Peer.Send(newPlayer, "root_late_join", new object[] {ModeKey});
        }

        protected override void Start()
        {
            base.Start();
            
            // Opening the menu claims ownership of the bubble; unlike SetOperation, this does not
            // check whether the bubble is locked.
            menu.onOpen.AddListener(() =>
            {
                if (!Peer.IsOwner()) Peer.GetBubble().MakeMeOwner();
            });

            // Usually already registered at this point, because base.Start called
            // UpdateVisibility, and the override of that method ran SetOp.
            if (!_registered) SetOp(0);
        }
    
        // Handles initial setup on set op
        protected virtual void SetOp(int op)
        {
            // First call only. With docs present, element 1 becomes a text panel bound to this
            // node. Element 0 is always the dropdown, with one option per operation in
            // registration order.
            if (!_registered)
            {
                RegisterOperations();
                if (docs && docs.docs is {Length: > 0})
                {
                    menu.elements = new BrabeMexContextMenuElement[2];
                    menu.elements[1] = new BrabeMexContextMenuElement
                    {
                        mode = BrabeMexContextMenuElement.Mode.TEXT,
                        textMeshNum = 0,
                        textMeshReceiver = this
                    };
                }
                else
                {
                    menu.elements = new BrabeMexContextMenuElement[1];
                }

                menu.elements[0] = new BrabeMexContextMenuElement
                {
                    mode = BrabeMexContextMenuElement.Mode.TMP_DROPDOWN,
                    dropdownOptions = new List<TMP_Dropdown.OptionData>(),
                    dropdownReceiver = this,
                    onDropdownChanged = new BrabeMexContextMenuElement.MenuIntEvent
                    {
                        onChange = new UnityEvent<int>()
                    }
                };
                menu.elements[0].onDropdownChanged.onChange.AddListener(SetOperation);
                foreach (var entry in _operations)
                {
                    var optionData = new TMP_Dropdown.OptionData();
                    menu.elements[0].dropdownOptions.Add(optionData);
                    BindDropdownOption(entry.Value, optionData);
                }
            }

            // Indices past the end wrap to 0; for example, with three operations, op 5 selects the
            // first. If the lookup still yields nothing, index 0 is tried again.
            if (op >= _operations.Count) op = 0;
            _operations.TryGetAtIndex(op, out var operation);
            if (operation == null) _operations.TryGetAtIndex(0, out operation);
            
            var kvp = operation.Value;
            var opData = kvp.Value;
            

            
            // Set Translation
            if (text)
                UpdateNodeLabel(opData);
            // Update material
            if (icon && opData.NodeFormat is {materialKey: not null} && !string.IsNullOrEmpty(opData.NodeFormat.materialKey))
            {
                // The InstancingEnable component is started by hand and then disabled before the
                // shared material is swapped. The new empty property block clears earlier
                // per-renderer overrides.
                var noInst = icon.GetComponent<InstancingEnable>();
                noInst.Start();
                noInst.enabled = false;
                icon.sharedMaterial = MaterialTable.GetMaterial(opData.NodeFormat?.materialKey, opData.NodeFormat?.colorKey);
                icon.SetPropertyBlock(new MaterialPropertyBlock());
            }
        
            // Handles checking if there's a change to avoid unnecessary work on network syncs
            if (ModeKey != kvp.Key || !_registered)
            {
                ModeKey = kvp.Key;
                UpdateSockets();
                UpdateDocText();
                OnOpChange();
            }
        
            _registered = true;
        }

        /// <summary>
        /// Hook for subclasses. It runs after the sockets and docs already match the new ModeKey.
        /// </summary>
        protected virtual void OnOpChange()
        {
        }

        /// <summary>
        /// The option text is filled in by the translation callback, which also refreshes the
        /// dropdown caption once a dropdown has been registered.
        /// </summary>
        private void BindDropdownOption(Operation operation, TMP_Dropdown.OptionData option)
        {
            operation.LabelTranslation.WithAction(translated =>
            {
                option.text = translated;
                if (_dropdown != null)
                    _dropdown.RefreshShownValue();
            });
            VXRLTranslationHandler.Translate(operation.LabelTranslation);
        }

        /// <summary>
        /// Rebinds the shared label translation to the operation's key; the callback checks text
        /// again when it runs.
        /// </summary>
        private void UpdateNodeLabel(Operation operation)
        {
            _nodeLabelTranslation.Mode = VXRLTranslationMode.Key;
            _nodeLabelTranslation.Key = operation.TranslationKey;
            _nodeLabelTranslation.WithAction(translated =>
            {
                if (text)
                    text.SetText(translated);
            });
            VXRLTranslationHandler.Translate(_nodeLabelTranslation);
        }

        /// <summary>
        /// Clears every translation callback so that none can touch this node's text or dropdown
        /// options after it is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            _nodeLabelTranslation.WithAction(null);
            foreach (var operation in _operations)
                operation.Value.LabelTranslation.WithAction(null);
        }
    }
}
