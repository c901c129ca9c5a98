/*
 * Syncs a slider's value through the toolkit's network operations object rather than opcode
 * messages. The slider registers a float slot with its starting value, reports each local change
 * to that slot, and receives remote values through ICreatorToolkitFloatSynced. A missing Slider or
 * a missing network operations instance is logged and leaves the slider unsynced.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.CreatorToolkit
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Slider))]
    public class VXRL_CTK_MakeUISliderNetworked : CreatorToolkitBehaviour, ICreatorToolkitFloatSynced
    {
        private Slider slider;
        /// <summary>
        /// Stays -1 until registration succeeds; OnLocalValueChanged sends nothing while it is
        /// negative.
        /// </summary>
        private int floatId = -1;
        private bool suppress;

        public override int InitializationOrder => 100;

        protected override void OnInitializeToolkit()
        {
            slider = GetComponent<Slider>();
            if (slider == null)
            {
                Debug.LogError("Make UI Slider Networked needs a Slider on this object.", this);
                return;
            }

            var networkOperations = CreatorToolkitNetworkOperations.Instance;
            if (networkOperations == null)
            {
                Debug.LogError("Creator Toolkit NetworkOperations is missing. Networked toolkit scripts require SceneSettings to spawn it.", this);
                return;
            }

            floatId = networkOperations.RegisterFloat(this, slider.value);
            slider.onValueChanged.AddListener(OnLocalValueChanged);
        }

        private void OnLocalValueChanged(float value)
        {
            if (suppress || floatId < 0)
                return;

            var networkOperations = CreatorToolkitNetworkOperations.Instance;
            if (networkOperations == null)
                return;

            networkOperations.ReportFloat(floatId, value);
        }

        void ICreatorToolkitFloatSynced.ReceiveNetworkedFloat(float value)
        {
            if (slider == null)
                return;

            // Values equal within Mathf.Approximately are skipped, so a received value that
            // matches the current one raises no events.
            if (Mathf.Approximately(slider.value, value))
                return;

            // The suppress flag stops the manual onValueChanged call from reporting the received
            // value back, while other listeners still hear it.
            suppress = true;
            slider.SetValueWithoutNotify(value);
            slider.onValueChanged.Invoke(value);
            suppress = false;
        }

        private void OnDestroy()
        {
            if (slider != null)
                slider.onValueChanged.RemoveListener(OnLocalValueChanged);
        }
    }
}
