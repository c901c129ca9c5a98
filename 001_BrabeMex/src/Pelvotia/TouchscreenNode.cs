/*
 * Turns a grid of up to nine UI buttons into a networked node that fires a flow and reports which
 * button was pressed. Presses are sent as an "on_press" message to the ALL target, and the output
 * sockets are set only when that message is received. The layout decides how many buttons show and
 * the grid's constraint count. The access mode decides who can click them. Both settings are
 * streamed as two ints and mirrored into any registered dropdowns. Opening the context menu claims
 * ownership, and losing ownership closes it.
 */
using CreatorSpace;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Pelvotia
{
    public class TouchscreenNode : AbstractNode, ITMPDropdownReceiver
    {
        public BrabeMexContextMenuProvider menu;
        public Button b1;
        public Button b2;
        public Button b3;
        public Button b4;
        public Button b5;
        public Button b6;
        public Button b7;
        public Button b8;
        public Button b9;
        public GridLayoutGroup grid;
        public FlowOutputSocket onButton;
        public NumberOutputSocket whichButton;
        public PhysicalButtonPress buttonHandler;
        /// <summary>
        /// Filled lazily by RegisterButtons from b1 to b9 in order. Every method that indexes it
        /// calls RegisterButtons first, so the order of Start, StreamRead or dropdown callbacks
        /// does not matter.
        /// </summary>
        private readonly Button[] _buttons = new Button[9];

        // Streamed params

        private ButtonLayout _layout;

        private AccessMode _access;

        #region Util enums

        /// <summary>
        /// The enum order is the wire and dropdown value: 0 is B1X1 and 5 is B3X3. Any int outside
        /// 0 to 5 reaches the default branch of HandleLayoutChange and throws.
        /// </summary>
        private enum ButtonLayout
        {
            B1X1,
            B2X1,
            B3X1,
            B2X2,
            B3X2,
            B3X3
        }

        /// <summary>
        /// Its values are the ints streamed and shown in the access dropdown, so reordering them
        /// changes what existing data means.
        /// </summary>
        private enum AccessMode
        {
            PUBLIC,
            OWNER,
            HOST
        }
        #endregion

        #region Cached references
        /// <summary>
        /// These stay null until RegisterDropdown runs, which is why the change handlers update
        /// them with ?. calls.
        /// </summary>
        TMP_Dropdown _layoutDropdown;
        TMP_Dropdown _accessDropdown;
        #endregion
        
        /// <summary>
        /// Guards RegisterButtons so the array is filled once, however many handlers call it.
        /// </summary>
        bool _buttonsRegistered;
        
        protected override void Start()
        {
            base.Start();
            // Editing the node through the menu requires ownership, so opening the menu requests
            // it when this peer is not already the owner.
            menu.onOpen.AddListener(() =>
            {
                if (!Peer.IsOwner())
                {
                    Peer.GetBubble().MakeMeOwner();
                }
            });
        }

        protected override void OnBubbleOwnershipChange(SelectionBubble bubble)
        {
            base.OnBubbleOwnershipChange(bubble);
            // Ownership events can arrive for other bubbles, and only this node's own bubble is
            // relevant here.
            if (bubble != Bubble) return;
            // Reapplies the current access mode, because OWNER mode's interactable state depends
            // on Peer.IsOwner, which has just changed.
            HandleAccessChange((int)_access);
            if (!bubble.HasOwnership())
            {
                menu.ForceCloseMenu();
            }
        }

        private void RegisterButtons()
        {
            if (_buttonsRegistered) return;
            _buttonsRegistered = true;
            _buttons[0] = b1;
            _buttons[1] = b2;
            _buttons[2] = b3;
            _buttons[3] = b4;
            _buttons[4] = b5;
            _buttons[5] = b6;
            _buttons[6] = b7;
            _buttons[7] = b8;
            _buttons[8] = b9;
        }

        /// <summary>
        /// Shows the first count buttons and hides the rest. For count 4, indexes 0 to 3 pass i
        /// &lt;= 3 and 4 to 8 are hidden. The physical press handler then re-caches its selectables
        /// so it reflects the new set.
        /// </summary>
        private void SetButtons(int count)
        {
            RegisterButtons();
            for (var i = 0; i < 9; i++)
            {
                _buttons[i].gameObject.SetActive(i <= count - 1);
            }
            buttonHandler.CacheSelectables();
        }

        /// <summary>
        /// Button handler, takes the input button index and sends out a flow and the button index
        /// </summary>
        /// <param name="button"></param>
        public void HandleButton(int button)
        {
            // Nothing fires locally here. The press travels as the "on_press" message and is
            // handled in OnPressRPC, which sets the outputs.
            Peer.Send(BubbleTarget.ALL, "on_press", button);
        }

        public void HandleLayoutChange(int layout)
        {
            RegisterButtons();
            _layout = (ButtonLayout)layout;
            // Updates the dropdown without triggering its change callback, which would otherwise
            // call back into this handler.
            _layoutDropdown?.SetValueWithoutNotify(layout);
            // Resets to 3 before the switch, so only B2X2 overrides it. For example, switching
            // from B2X2 to B3X2 shows six buttons with constraintCount back at 3.
            grid.constraintCount = 3;
            switch (_layout)
            {
                case ButtonLayout.B1X1:
                    SetButtons(1);
                    break;
                case ButtonLayout.B2X1:
                    SetButtons(2);
                    break;
                case ButtonLayout.B3X1:
                    SetButtons(3);
                    break;
                case ButtonLayout.B2X2:
                    SetButtons(4);
                    grid.constraintCount = 2;
                    break;
                case ButtonLayout.B3X2:
                    SetButtons(6);
                    break;
                case ButtonLayout.B3X3:
                    SetButtons(9);
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Applies the mode to all nine buttons, including hidden ones, so the interactable state
        /// is already right when a later layout change reveals them.
        /// </summary>
        public void HandleAccessChange(int access)
        {
            RegisterButtons();
            _access = (AccessMode)access;
            _accessDropdown?.SetValueWithoutNotify(access);
            // The access check reads ownership and master state at the moment of the change; it is
            // re-evaluated when ownership changes, but not when master state changes.
            switch (_access)
            {
                case AccessMode.PUBLIC:
                    foreach (var button in _buttons)
                    {
                        button.interactable = true;
                    }
                    break;
                case AccessMode.OWNER:
                    foreach (var button in _buttons)
                    {
                        button.interactable = Peer.IsOwner();
                    }
                    break;
                case AccessMode.HOST:
                    foreach (var button in _buttons)
                    {
                        button.interactable = Peer.IsMaster();
                    }
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
        
        /// <summary>
        /// Is called when a TMP Dropdown with a target of this node is instantiated.
        /// 0 = Layout
        /// 1 = Access Mode
        /// </summary>
        /// <param name="dropdown"></param>
        /// <param name="num"></param>
        public void RegisterDropdown(TMP_Dropdown dropdown, int num)
        {
            // The num argument selects which setting the dropdown edits. The dropdown is first
            // synced to the current value silently and then cached, so later changes from the
            // network keep it in step.
            switch (num)
            {
                case 0:
                    dropdown.SetValueWithoutNotify((int)_layout);
                    _layoutDropdown = dropdown;
                    break;
                
                case 1:
                    dropdown.SetValueWithoutNotify((int)_access);
                    _accessDropdown = dropdown;
                    break;

                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }

        #region STREAMING

        public override void RegisterMessages()
        {
            base.RegisterMessages();
            // Pairs with the Send in HandleButton. The message name and the int payload type must
            // match on both sides.
            Peer.RegisterMessage("on_press", new System.Action<int>(OnPressRPC));
        }

        private void OnPressRPC(int button)
        {
            // The index is set before Flow, so nodes downstream that read whichButton during the
            // flow see this press.
            whichButton.SetSocketValue(button);
            onButton.Flow();
        }

        public override object[] StreamWrite()
        {
            // Order is fixed as layout then access. StreamRead expects exactly this two-int shape.
            return new object[] { (int)_layout, (int)_access };
        }

        public override void StreamRead(object[] data)
        {
            RegisterButtons();
            // Data with the wrong length or wrong types is ignored completely, and the current
            // state is kept.
            if (data == null || data.Length != 2)
            {
                return;
            }

            if (data[0] is not int || data[1] is not int)
            {
                return;
            }
            var layoutToSet = (int)data[0];
            var accessToSet = (int)data[1];
            // Each setting is reapplied only when it differs from the current one. Incoming values
            // equal to the current ones, such as 0 and 0 against the defaults, trigger no handler.
            if ((int)_layout != layoutToSet)
            {
                HandleLayoutChange(layoutToSet);
            }

            if ((int)_access != accessToSet)
            {
                HandleAccessChange(accessToSet);
            }
        }
        #endregion
    }
}
