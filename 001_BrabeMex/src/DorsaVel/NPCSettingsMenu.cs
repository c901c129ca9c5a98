/*
 * Drives an NPC settings panel. A deafen button sends a networked telegram so that clients refresh
 * the deafen label, and a radius button locally shows or hides the radius sprite and swaps its
 * label. LazyRegister binds the telegram name to ToggleDeafen so that it can be received.
 */
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TelegramSystem;

namespace DorsaVel
{
    public class NPCSettingsMenu : MonoBehaviourPun, ILazyTelegram
    {
        [Header("Deafen")]
        [SerializeField] private NPCListener listener;
        [SerializeField] private Sprite checkmarkSprite;
        [SerializeField] private Sprite xSprite;
        [SerializeField] private Image deafenIcon;
        [SerializeField] private TextMeshProUGUI deafenText;
        [SerializeField] private Button deafenButton;

        [Header("Radius")]
        [SerializeField] private SpriteRenderer radiusSpriteRenderer;
        [SerializeField] private Button radiusButton;
        [SerializeField] private TextMeshProUGUI radiusText;


        public void LazyRegister()
        {
            Telegram.Register("ToggleDeafen", photonView, new System.Action(ToggleDeafen));
        }

        private void Start()
        {
            deafenButton.onClick.AddListener(ToggleDeafenNetworked);
            radiusButton.onClick.AddListener(ToggleRadius);
        }

        private void ToggleDeafenNetworked()
        {
            // RpcTarget.AllBuffered is Photon's target for every client including the sender,
            // buffered for players who join later.
            photonView.SendTelegram("ToggleDeafen", RpcTarget.AllBuffered);
        }
        private void ToggleDeafen()
        {
            // The label comes from the local player's mute state read through the listener, not
            // from a flipped flag, so repeated calls show the same text until that state changes.
            if (listener.isMuted)
            {
                deafenText.text = "Avatar is Deafened";
            }
            else
            {
                deafenText.text = "Deafen Avatar";
            }
        }


        private void ToggleRadius()
        {
            // The sprite's enabled state is the only toggle state, and the label is set to match
            // it.
            if (radiusSpriteRenderer.enabled)
            {
                radiusSpriteRenderer.enabled = false;
                radiusText.text = "Show Radius";
            }
            else
            {
                radiusSpriteRenderer.enabled = true;
                radiusText.text = "Hide Radius";

            }
        }
    }
}
