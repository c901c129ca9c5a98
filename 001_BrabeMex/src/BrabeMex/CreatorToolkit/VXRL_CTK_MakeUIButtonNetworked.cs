/*
 * Routes a button's clicks through the network. The button's original onClick event, with its
 * listeners, is set aside and replaced by one that only sends a Clicked message; the original
 * listeners run when that message is received.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrabeMex.CreatorToolkit
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(Button))]
    public class VXRL_CTK_MakeUIButtonNetworked : CreatorToolkitNetworkedBehaviour
    {
        private const int Clicked = 0;

        private Button button;
        private Button.ButtonClickedEvent proxiedClick;

        public override int InitializationOrder => 100;

        protected override void OnInitializeNetworked()
        {
            button = GetComponent<Button>();
            if (button == null)
            {
                Debug.LogError("Make UI Button Networked needs a Button on this object.", this);
                return;
            }

            proxiedClick = button.onClick;
            // Listeners added to onClick after this point go to the new event and run only
            // locally, with no network message.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(OnLocalClick);
        }

        private void OnLocalClick()
        {
            SendNetworked(Clicked);
        }

        protected override void OnReceiveNetworked(int opcode)
        {
            if (opcode != Clicked)
                return;

            proxiedClick?.Invoke();
        }

        private void OnDestroy()
        {
            // Restores the original event; if initialization failed, proxiedClick is null and
            // nothing is restored.
            if (button == null || proxiedClick == null)
                return;

            button.onClick = proxiedClick;
        }
    }
}
