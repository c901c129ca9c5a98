/*
 * Syncs a toggle's on state over the network as a state message, encoding on as 1 and off as 0.
 * Received states are applied locally without being sent back out.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.CreatorToolkit
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Toggle))]
    public class VXRL_CTK_MakeUIToggleNetworked : CreatorToolkitNetworkedBehaviour
    {
        private const int SetValue = 0;

        private Toggle toggle;
        private bool suppress;

        public override int InitializationOrder => 100;

        protected override void OnInitializeNetworked()
        {
            toggle = GetComponent<Toggle>();
            if (toggle == null)
            {
                Debug.LogError("Make UI Toggle Networked needs a Toggle on this object.", this);
                return;
            }

            toggle.onValueChanged.AddListener(OnLocalValueChanged);
        }

        private void OnLocalValueChanged(bool isOn)
        {
            if (suppress)
                return;

            SendNetworkedState(SetValue, isOn ? 1 : 0);
        }

        /// <summary>
        /// Only the opcode-and-argument form carries toggle state; plain opcodes are ignored.
        /// </summary>
        protected override void OnReceiveNetworked(int opcode) { }

        protected override void OnReceiveNetworked(int opcode, int argument)
        {
            if (opcode != SetValue || toggle == null)
                return;

            // Any nonzero argument counts as on, not only 1.
            Apply(argument != 0);
        }

        private void Apply(bool isOn)
        {
            if (toggle.isOn == isOn)
                return;

            // Suppress blocks OnLocalValueChanged while onValueChanged is raised by hand, so other
            // listeners see the remote change without it being sent again. If the toggle already
            // matches, nothing is raised.
            suppress = true;
            toggle.SetIsOnWithoutNotify(isOn);
            toggle.onValueChanged.Invoke(isOn);
            suppress = false;
        }

        private void OnDestroy()
        {
            if (toggle != null)
                toggle.onValueChanged.RemoveListener(OnLocalValueChanged);
        }
    }
}
