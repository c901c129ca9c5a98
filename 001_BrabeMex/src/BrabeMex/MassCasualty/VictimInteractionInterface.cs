using Photon.Pun;
using Photon.Realtime;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Newtonsoft.Json;

using UIButton = UnityEngine.UI.Button;

namespace BrabeMex.MassCasualty
{
    public class VictimInteractionInterface : NPCInteractionInterface
    {
        // For all animator controls
        [SerializeField]
        private Animator anim;

        // Below are references to UI objects that are generated
        // upon the instantiation of the victim
        [SerializeField]
        private RadialLayout radialLayout;
        [SerializeField]
        private TextMeshProUGUI subtitlesText;
        [SerializeField]
        private TextMeshProUGUI promptText;

        [SerializeField]
        private LayoutGroup logLayoutGroup;     // Used to scroll based on how many dialog messages we have
        [SerializeField]
        private TextMeshProUGUI logTextEntryPrefab;

        // For all interactions through world canvas
        private CanvasGroup canvasGroup;
        [SerializeField]
        private CanvasGroup interactGroup;
        [SerializeField]
        private CanvasGroup observeGroup;
        [SerializeField]
        private CanvasGroup diagnosisGroup;
        [SerializeField]
        private TMP_Dropdown diagnosisDropdown;

        // Dialog/subtitle playback systems
        [SerializeField]
        private GameObject dialogCanvasController;
        [SerializeField]
        private AudioSource dialogAudioSource;
        [SerializeField]
        private CallaTixDialogButton dialogButtonPrefab;
        [SerializeField]
        private DialogPage dialogPagePrefab;
        [SerializeField]
        private DialogPage dialogPageRoot;
        [SerializeField]
        private UIButton repeatDialogButton;

        [SerializeField]
        private TextMeshProUGUI nameText;
        [SerializeField]
        private GameObject nameCanvasController;

        // Store a copy of patient attributes
        // to display for name, medical info, etc...
        private NPCDialog victimAttributes;

        // Holds reference to UI elements that are instantiated/deleted
        // as dialog options change
        private Dictionary<string, CallaTixDialogButton> buttonsMap = new Dictionary<string, CallaTixDialogButton>();

        [SerializeField]
        private Transform interfaceRoot;

        [SerializeField]
        private Victim victimRef;

        [SerializeField]
        private CanvasGroup vitalsCanvas;

        [SerializeField]
        private CanvasGroup historyCanvasGroup;
        [SerializeField]
        private UIButton historyCanvasGroupOpenButton;
        public CallaTixDialogButton takeALookButton;

        public CallaTixDialogButton calmButton;
        public CallaTixDialogButton lieButton;
        public CallaTixDialogButton sitButton;
        public CallaTixDialogButton standButton;

        public List<string> activated = new List<string>();

        private bool isTalking;
        private Coroutine talkRoutine;

        public CanvasGroup GetCanvasGroup => canvasGroup;
        public CanvasGroup GetInteractGroup => interactGroup;
        public CanvasGroup GetObserveGroup => observeGroup;
        public CanvasGroup GetDiagnosisGroup => diagnosisGroup;


        /// <summary>
        /// The canvas group must be on the same object; later Enable and DisableInteraction calls
        /// use it.
        /// </summary>
        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();

            // Cache victim dialog attributes
            victimAttributes = victimRef.Dialog;

            // Set initial toggles
            lieButton.button.onClick.AddListener(() =>
            {
                sitButton.gameObject.SetActive(true);
                standButton.gameObject.SetActive(true);
                lieButton.gameObject.SetActive(false);
            });

            standButton.button.onClick.AddListener(() =>
            {
                sitButton.gameObject.SetActive(true);
                lieButton.gameObject.SetActive(true);
                standButton.gameObject.SetActive(false);
            });

            sitButton.button.onClick.AddListener(() =>
            {
                standButton.gameObject.SetActive(true);
                lieButton.gameObject.SetActive(true);
                sitButton.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Activating a state twice has no effect; a label is recorded even when the dialog has no
        /// option group for it.
        /// </summary>
        public void ActivateNewState(string stateLabel)
        {
            if (activated.Contains(stateLabel))
            {
                return;
            }

            activated.Add(stateLabel);

            if (!victimRef.Dialog.dialogOptionGroupsMap.ContainsKey(stateLabel))
            {
                return;
            }

            DialogOptionGroup dialogVictimOption = victimRef.Dialog.dialogOptionGroupsMap[stateLabel];

            foreach (KeyValuePair<string, DialogOption> dialogKVP in dialogVictimOption.victimDialogMap)
            {
                SimulationEvent.Type type = dialogKVP.Value.userAction.type;

                if (dialogKVP.Value.hasButton)
                {
                    // Only options with hasButton get a button; the others stay reachable through
                    // other paths.
                    CallaTixDialogButton newDialogButton = Instantiate(dialogButtonPrefab, radialLayout.transform);

                    newDialogButton.button.onClick.AddListener(() => { UpdateRadial(); });

                    // The newly created button uses the DialogOption's translation to simplify syntax.
                    VXRLTranslationHandler.Translate(newDialogButton.tmp, dialogKVP.Value.userAction.GetTextTranslation());
                    // This clears every listener added so far, so the button only calls Interact.
                    newDialogButton.button.onClick.RemoveAllListeners();

                    newDialogButton.button.onClick.AddListener(() => { victimRef.Interact(dialogKVP.Value.userAction.name, type); });
                    // Keys combine the state label and option key; a repeated combination would
                    // make Add throw.
                    buttonsMap.Add(stateLabel + dialogKVP.Key, newDialogButton);

                    newDialogButton.InitializeType(type);

                    dialogKVP.Value.button = newDialogButton;
                    // The button starts visible only when the option is currently available.
                    dialogKVP.Value.button.gameObject.SetActive(dialogKVP.Value.available);
                }
            }
        }

        /// <summary>
        /// Reverses ActivateNewState: destroys the state's buttons and drops their keys, so the
        /// state can be activated again later.
        /// </summary>
        public void DeactivateState(string stateLabel)
        {
            if (!activated.Contains(stateLabel))
            {
                return;
            }

            activated.Remove(stateLabel);

            if (!victimRef.Dialog.dialogOptionGroupsMap.ContainsKey(stateLabel))
            {
                return;
            }

            DialogOptionGroup dialogVictimOption = victimRef.Dialog.dialogOptionGroupsMap[stateLabel];

            foreach (KeyValuePair<string, DialogOption> dialogKVP in dialogVictimOption.victimDialogMap)
            {
                string buttonLabel = stateLabel + dialogKVP.Key;
                CallaTixDialogButton dialogButton = null;

                if (buttonsMap.ContainsKey(buttonLabel) == true)
                {
                    dialogButton = buttonsMap[buttonLabel];
                    Destroy(dialogButton.gameObject);
                    buttonsMap.Remove(buttonLabel);
                }
            }
        }

        private void Start()
        {
            List<string> presetStateLabels = new List<string>(this.activated);
            this.activated.Clear();
            foreach (string activatedStateLabel in presetStateLabels)
            {
                ActivateNewState(activatedStateLabel);
            }

            // Inform dialog system that it needs to use the initial states for activation.
            if (!this.activated.Contains("initial"))
            {
                ActivateNewState("initial");
            }

            nameText.text = victimRef.Dialog.firstName + " " + victimRef.Dialog.lastName;
            UpdateRadial();
        }

        // When the user clicks a button/enacts an event, we
        // must do the following:
        // - play the dialog associated with that event
        // - calculate which new dialogs are available after that performed dialog
        // - deactivate the current dialog
        private IEnumerator DialogRoutine(DialogOption dialog)
        {
            // The short delay lets the click that started the dialog finish before the interface
            // is hidden.
            yield return new WaitForSeconds(0.1f);

            isTalking = true;
            DisableInteraction();

            // If the response clip is applicable, play it
            if (dialog.responseClip != null)
            {
                dialogAudioSource.PlayOneShot(dialog.responseClip);

                anim.SetTrigger("startTalking");
                // PlayOneShot may not report playing on the same frame, so the loop below waits
                // until it does.
                yield return new WaitUntil(() => dialogAudioSource.isPlaying);

                // For talking animation w/ audio
                float talkWeight = 0f;
                float[] spectrum = new float[128];

                while (dialogAudioSource.isPlaying)
                {
                    // The first index is the one we're keen on
                    dialogAudioSource.GetSpectrumData(spectrum, 0, FFTWindow.Rectangular);
                    // Eases towards 15 times the lowest frequency bin: a bin value of 0.02 gives a
                    // target of 0.3, and from 0 one step reaches 0.255.
                    talkWeight = Mathf.Lerp(talkWeight, spectrum[0] * 15f, 0.85f);

                    anim.SetFloat("talkWeight", talkWeight);
                    yield return null;
                }

                anim.SetTrigger("stopTalking");
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                // With no clip, the subtitles stay for a fixed 3 seconds.
                yield return new WaitForSeconds(3f);

            }

            // Disable current dialog if it's not repeatable
            if (!dialog.repeatable && dialog.hasButton)
            {
                dialog.button?.gameObject.SetActive(false);
            }

            // Enable new dialog options based on either the victimDialogID (current state)
            // or the availableDialogOptions list
            foreach (DialogOptionGroup dialogOptionGroup in victimRef.Dialog.dialogOptionGroupsMap.Values)
            {
                // Need to go over available dialog options and enable them
                foreach (string key in dialog.activateOnCall)
                {
                    if (dialogOptionGroup.victimDialogMap.ContainsKey(key))
                    {
                        dialogOptionGroup.victimDialogMap[key].Activate();
                    }
                }

                foreach (string key in dialog.deactivateOnCall)
                {
                    if (dialogOptionGroup.victimDialogMap.ContainsKey(key))
                    {
                        dialogOptionGroup.victimDialogMap[key].Deactivate();
                    }
                }
            }

            UpdateRadial();

            dialogCanvasController.SetActive(false);
            Debug.Log("dialog over");
            // Cleared last, so StartDialog treats the routine as running until everything above
            // has finished.
            isTalking = false;
        }

        /// <summary>
        /// When a victim's interface should not be usable, such as as the first one's 
        /// use of subtitles and dialog animations, this method will make sure they cannot
        /// interact until the conditions have been satisfied.
        /// </summary>
        public void DisableInteraction()
        {
            this.canvasGroup.interactable = false;
            this.canvasGroup.blocksRaycasts = false;
            this.canvasGroup.alpha = 0f;
        }

        public void EnableInteraction()
        {
            this.canvasGroup.interactable = true;
            this.canvasGroup.blocksRaycasts = true;
            this.canvasGroup.alpha = 1f;
            UpdateRadial();
        }

        /// <summary>
        /// Rebuilds the radial so it accounts for buttons shown or hidden since the last layout.
        /// </summary>
        public void UpdateRadial()
        {
            // Raw recalculation helped with toggling visibility of certain dialog options
            radialLayout.CalculateRadial();
        }

        /// <summary>
        /// Currently the dialog panel is shared between the user and victim regardless of which triggered the dialog session 
        /// </summary>
        /// <param name="dialog">The Dialog system for question/answer</param>
        /// <param name="player">The player who triggered the dialog</param>
        /// <returns></returns>
        public Coroutine StartDialog(DialogOption dialog, Player player)
        {
            string playerName = $"[{player}]: ";
            string victimName = $"[{victimAttributes.firstName} {victimAttributes.lastName} ({victimAttributes.description})]: ";
            VXRLTranslationHandler.Translate(subtitlesText, victimRef.Dialog.GetResponseTranslation(dialog));
            VXRLTranslationHandler.Translate(promptText, dialog.userAction.GetTextTranslation());

            dialogCanvasController?.SetActive(true);

            // Force immediate recalculation of layout to scroll
            // to bottom and show latest messages
            logLayoutGroup.CalculateLayoutInputVertical();
            logLayoutGroup.CalculateLayoutInputHorizontal();
            logLayoutGroup.SetLayoutVertical();
            logLayoutGroup.SetLayoutHorizontal();

            // Toggling the group off and on makes Unity mark the layout for a rebuild.
            logLayoutGroup.enabled = false;
            logLayoutGroup.enabled = true;

            if (isTalking)
            {
                // Only one dialog routine runs at a time; a new dialog interrupts the one still
                // talking.
                StopCoroutine(talkRoutine);
            }

            talkRoutine = StartCoroutine(DialogRoutine(dialog));

            return talkRoutine;
        }

        private IEnumerator RepeatDialog()
        {
            yield break;
        }

        public void RevealName()
        {
            nameCanvasController.gameObject.SetActive(true);
        }

        public void HideName()
        {
        }

        public void RevealVitals()
        {
            // Fades the vitals panel in over 0.25 seconds.
            vitalsCanvas.LeanAlpha(1f, 0.25f);

            Vitals vitals = victimRef.Status.vitals;

            this.heartRateTMP.text = $"{vitals.pulse} BPM";
            this.respiratoryRateTMP.text = $"{vitals.respiratoryRate} BPM";
            this.bloodPressureTMP.text = $"{vitals.bloodPressureOver}/{victimRef.Status.vitals.bloodPressureUnder} mmHg";
            bool radialPulseTime = vitals.radialPulseDetectionTimeUnderTwoSeconds;
            // Shows "Yes" or "No" as fallback text when no translation is found.
            VXRLTranslationHandler.Translate(capillaryRefillTimeTMP, new VXRLTranslation((radialPulseTime) ? "common_yes" : "common_no") { FallbackText = (radialPulseTime) ? "Yes" : "No" });
        }


        [SerializeField]
        private TextMeshProUGUI heartRateTMP;
        [SerializeField]
        private TextMeshProUGUI respiratoryRateTMP;
        [SerializeField]
        private TextMeshProUGUI bloodPressureTMP;
        [SerializeField]
        private TextMeshProUGUI capillaryRefillTimeTMP;

        public void HideVitals()
        {
            vitalsCanvas.LeanAlpha(0f, 0.25f);
        }

        public void EnableHistory()
        {
            // Raycasts are blocked at once, but the panel only becomes interactable when the
            // fade-in finishes.
            historyCanvasGroup.LeanAlpha(1f, 0.5f).setOnComplete(() =>
            {
                historyCanvasGroup.interactable = true;
            });
            historyCanvasGroupOpenButton.gameObject.SetActive(false);
            historyCanvasGroup.blocksRaycasts = true;
        }

        /// <summary>
        /// Interaction is turned off before the fade starts, so the panel cannot be used while it
        /// fades out.
        /// </summary>
        public void DisableHistory()
        {
            historyCanvasGroup.interactable = false;
            historyCanvasGroup.blocksRaycasts = false;
            historyCanvasGroup.LeanAlpha(0f, 0.5f);
            historyCanvasGroupOpenButton.gameObject.SetActive(true);
        }
    }
}
