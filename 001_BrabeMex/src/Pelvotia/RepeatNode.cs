/*
 * Drives a flow output on each beat of the loop, either for a counted number of beats (mode 0) or
 * until a logic input reports true (mode 1). A flow into the start socket arms the loop, and
 * HandleBeat consumes that armed state on each beat. The selected mode decides which input socket
 * is visible. Only the bubble owner changes the mode, and late joiners receive it by message. The
 * loop counters travel through StreamWrite and StreamRead.
 */
using System;
using CreatorSpace;
using TMPro;
using UnityEngine;
using UnityEngine.XR.Content.Interaction;


namespace Pelvotia
{
    public class RepeatNode : AbstractLoopNode, ITMPDropdownReceiver
    {
        // Components
        
        public SocketLayoutGroup inputGroup;
        
        public BrabeMexContextMenuProvider menu;
        
        // Vars
        private int _selectedMode = 0;
        
        // Sockets
        
        public NumberInputSocket repeats;
        public LogicInputSocket shouldStop;
        public FlowOutputSocket output;
        public FlowOutputSocket onFinish;
        
        // State
        private int _remaining;
        /// <summary>
        /// Armed by StartFlow in mode 1 and cleared once shouldStop reads true after an output
        /// flow.
        /// </summary>
        private bool _beating;
        
        // Overrides

        protected override void Start()
        {
            base.Start();
            
            start.onFlow.AddListener(StartFlow);
            UpdateSockets();
        }
        
        /// <summary>
        /// The array order is the wire format: index 0 is the remaining count and index 1 the
        /// beating flag, which StreamRead reads back by position; the selected mode is not part of
        /// it.
        /// </summary>
        public override object[] StreamWrite()
        {
            return new object[] {_remaining, _beating};
        }

        public override void StreamRead(object[] data)
        {
            if (data == null || data.Length == 0) return;
            // The casts assume the layout written by StreamWrite; a null or empty array leaves the
            // current state as it is.
            _remaining = (int)data[0];
            _beating = (bool)data[1];
        }

        protected override void HandleBeat()
        {
            switch (_selectedMode)
            {
                // Counted mode: with 3 repeats, beats one to three each flow output, and the third
                // also flows onFinish as _remaining reaches 0; later beats do nothing until
                // StartFlow reloads the count.
                case 0:
                    if (_remaining != 0)
                    {
                        output.Flow();
                        _remaining--;

                        if (_remaining == 0)
                        {
                            onFinish.Flow();
                        }
                    }

                    break;
                // Conditional mode checks shouldStop only after flowing output, so output fires at
                // least once per start even if the condition is already true.
                case 1:
                    if (_beating)
                    {
                        output.Flow();

                        if (shouldStop.GetSocketValue())
                        {
                            _beating = false;
                            onFinish.Flow();
                        }
                    }

                    break;
                default:
                    // Only modes 0 and 1 are handled; any other value throws on the beat.
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Arms the loop for the current mode; starting again in mode 0 while counting replaces the
        /// remaining count.
        /// </summary>
        void StartFlow()
        {
            switch (_selectedMode)
            {
                case 0:
                    _remaining = (int)repeats.GetSocketValue();
                    break;
                // Every mode other than 0 arms by setting the beating flag.
                default:
                    _beating = true;
                    break;
            }
        }
        
        /// <summary>
        /// Only dropdown index 0 exists on this node; the value is set without notification, so
        /// syncing the displayed mode does not raise the dropdown's change event.
        /// </summary>
        public void RegisterDropdown(TMPro.TMP_Dropdown dropdown, int num)
        {
            if (num != 0) throw new ArgumentOutOfRangeException();
            dropdown.SetValueWithoutNotify(_selectedMode);
        }

        /// <summary>
        /// A non-owner first claims the bubble, and gives up silently if it is locked; ownership is
        /// claimed even when the chosen mode equals the current one.
        /// </summary>
        public void SetSelectedMode(int mode)
        {
            if (!Peer.IsOwner())
            {
                if (Peer.GetBubble().IsLocked) return;
                Peer.GetBubble().MakeMeOwner();
            }
            if (_selectedMode == mode) return;
            _selectedMode = mode;
            UpdateSockets();
        }
        
        /// <summary>
        /// Shows the repeat count only in mode 0 and the stop condition only in mode 1, then lets
        /// the layout group reflow the visible sockets.
        /// </summary>
        private void UpdateSockets()
        {
            repeats.gameObject.SetActive(_selectedMode == 0);
            shouldStop.gameObject.SetActive(_selectedMode == 1);
            inputGroup.UpdateGroup();
        }
        
        /// <summary>
        /// Ownership changes of other bubbles are ignored; losing ownership of this node's bubble
        /// closes its context menu.
        /// </summary>
        protected override void OnBubbleOwnershipChange(SelectionBubble bubble)
        {
            base.OnBubbleOwnershipChange(bubble);
            if (bubble != Bubble) return;
            if(!bubble.HasOwnership()) menu.ForceCloseMenu();
        }

        /// <summary>
        /// A new player receives the current mode directly, since the streamed state carries only
        /// the loop counters.
        /// </summary>
        protected override void HandleLateJoin(int newPlayer)
        {
            base.HandleLateJoin(newPlayer);
            Peer.Send(newPlayer, "repeat_late_join", _selectedMode);
        }

        /// <summary>
        /// The message name must match the one sent in HandleLateJoin.
        /// </summary>
        public override void RegisterMessages()
        {
            base.RegisterMessages();
            Peer.RegisterMessage("repeat_late_join", new Action<int>(LateJoinRPC));
        }
        
        /// <summary>
        /// Applies the owner's mode on the joining client, skipping the socket refresh when nothing
        /// changed.
        /// </summary>
        private void LateJoinRPC(int initialMode)
        {
            if (_selectedMode == initialMode) return;
            _selectedMode = initialMode;
            UpdateSockets();
        }
    }
}
