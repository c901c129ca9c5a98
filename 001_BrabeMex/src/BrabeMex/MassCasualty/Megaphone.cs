/*
 * Offers megaphone commands, each as an on-screen button and as a key that must be held for
 * buttonPressTime seconds. Start spawns one UI entry per command from the template and wires its
 * click and key. Once Photon is connected and a master client exists, non-master clients hide and
 * disable master-only commands. Update accumulates hold time per key, fires once per hold and
 * drives the fill circle. Every command failure is forwarded to the shared onFail event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using NaughtyAttributes;
using Photon.Pun;
using TMPro;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace BrabeMex.MassCasualty
{
    public class Megaphone : MonoBehaviour
    {
        [Serializable]
        public class MegaphoneButton
        {
            [HideInInspector] public MegaphoneButtonUI buttonUI;
            public string buttonDescription;
            public UnityEvent onPress;
            public UnityEvent onFail;
            public InputAction keyInput;
            public bool isMasterClientOnly;
            
            /// <summary>
            /// Seconds the key has been held. It resets on release and after the command fires.
            /// </summary>
            [HideInInspector] public float pressTime;
            /// <summary>
            /// Set after a hold fires, so the command fires once per hold instead of again every
            /// buttonPressTime while the key stays down.
            /// </summary>
            [HideInInspector] public bool wasJustPressedButNotReleased;

            public void Press()
            {
                // On other clients, master-only commands return silently without raising onFail.
                if (isMasterClientOnly && !PhotonNetwork.IsMasterClient) return;
                // Fails when there is no simulation instance or it is not in simulation.
                if (SimulationInstance.Instance == null)
                {
                    onFail?.Invoke();
                    return;
                }

                if (!SimulationInstance.Instance.InSimulation)
                {
                    onFail?.Invoke();
                    return;
                }

                onPress?.Invoke();
            }
        }

        public float buttonPressTime = 1f;

        public List<MegaphoneButton> megaphoneButtons = new List<MegaphoneButton>();

        public MegaphoneButtonUI buttonTemplate;
        public Transform buttonContainer;
        
        public UnityEvent onFail;

        private void Start()
        {
            for (int i = 0; i < megaphoneButtons.Count; i++)
            {
                MegaphoneButton button = megaphoneButtons[i];
                MegaphoneButtonUI buttonInstance = Instantiate(buttonTemplate, buttonContainer);
                button.buttonUI = buttonInstance;
                // Captures the per-iteration local, so each listener presses its own command.
                button.buttonUI.button.onClick.AddListener(() => button.Press());
                buttonInstance.buttonText.text = button.buttonDescription;
                // The key hint shows the binding's display string in lower case.
                buttonInstance.keyTipText.text = button.keyInput.GetBindingDisplayString().ToLower();
                button.onFail.AddListener(OnFail);
                button.keyInput.Enable();
            }

            StartCoroutine(WaitForMasterClient());
        }

        private IEnumerator WaitForMasterClient()
        {
            yield return new WaitUntil(() => PhotonNetwork.IsConnectedAndReady);
            yield return new WaitUntil(() => PhotonNetwork.MasterClient != null);
            
            // The master client keeps every command.
            if (PhotonNetwork.IsMasterClient) yield break;
            
            foreach (MegaphoneButton button in megaphoneButtons)
            {
                if (!button.isMasterClientOnly)
                    continue;
                
                button.keyInput.Disable();
                button.buttonUI.gameObject.SetActive(false);
            }
        }

        private void OnFail()
        {
            onFail?.Invoke();
        }

        private void Update()
        {
            for (int i = 0; i < megaphoneButtons.Count; i++)
            {
                MegaphoneButton button = megaphoneButtons[i];
                
                if (button.keyInput.IsPressed())
                {
                    if (button.wasJustPressedButNotReleased) continue;
                    
                    button.pressTime += Time.deltaTime;
                    // With buttonPressTime 1 at 60 frames per second, about 60 frames of holding
                    // fill the circle and fire Press.
                    if (button.pressTime >= buttonPressTime)
                    {
                        button.Press();
                        button.pressTime = 0;
                        button.wasJustPressedButNotReleased = true;
                    }
                }
                else
                {
                    button.pressTime = 0;
                    button.wasJustPressedButNotReleased = false;
                }

                // The fill shows hold progress from 0 toward 1. It drops to 0 after firing or on
                // release.
                button.buttonUI.circleImage.fillAmount = button.pressTime / buttonPressTime;
            }
        }
    }
}
