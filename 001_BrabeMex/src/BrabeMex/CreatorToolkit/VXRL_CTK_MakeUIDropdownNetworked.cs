/*
 * Syncs a TextMesh Pro dropdown's selected index over the network as a state message with one
 * argument, and applies received indices locally without sending them back out.
 */
using TMPro;
using UnityEngine;

namespace BrabeMex.CreatorToolkit
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(TMP_Dropdown))]
    public class VXRL_CTK_MakeUIDropdownNetworked : CreatorToolkitNetworkedBehaviour
    {
        private const int SetValue = 0;

        private TMP_Dropdown dropdown;
        /// <summary>
        /// True only while Apply raises onValueChanged itself, so OnLocalValueChanged does not
        /// resend a value that came from the network.
        /// </summary>
        private bool suppress;

        public override int InitializationOrder => 100;

        protected override void OnInitializeNetworked()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            if (dropdown == null)
            {
                Debug.LogError("Make UI Dropdown Networked needs a TextMesh Pro Dropdown on this object.", this);
                return;
            }

            dropdown.onValueChanged.AddListener(OnLocalValueChanged);
        }

        private void OnLocalValueChanged(int index)
        {
            if (suppress)
                return;

            SendNetworkedState(SetValue, index);
        }

        /// <summary>
        /// Only the opcode-and-argument form carries dropdown state; plain opcodes are ignored.
        /// </summary>
        protected override void OnReceiveNetworked(int opcode) { }

        protected override void OnReceiveNetworked(int opcode, int argument)
        {
            if (opcode != SetValue || dropdown == null)
                return;

            Apply(argument);
        }

        private void Apply(int index)
        {
            if (dropdown.value == index)
                return;

            suppress = true;
            // Setting the value without notify and then invoking the event by hand lets other
            // listeners react to the remote change. For example, with local value 0 and received
            // 2, the dropdown shows 2, listeners get 2, and nothing is sent.
            dropdown.SetValueWithoutNotify(index);
            dropdown.onValueChanged.Invoke(index);
            suppress = false;
        }

        private void OnDestroy()
        {
            if (dropdown != null)
                dropdown.onValueChanged.RemoveListener(OnLocalValueChanged);
        }
    }
}
