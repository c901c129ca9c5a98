/*
 * Drives an NPC that carries a victim to a seat for a requested location and explains refused
 * requests with a dialog. CallForTransport starts TransportVictimRoutine, which fades the EMT in,
 * walks to the victim and asks the SimulationInstance for a seat. It then either plays an error
 * dialog or carries the victim to that seat. Afterwards the EMT walks back to the waiting area and
 * fades out. Destinations are set only on the master client, while every client runs the routine
 * and waits on GetArrived. Error dialogs pick a translation key by DialogOption identity and
 * animate speech from the audio spectrum.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using Photon.Pun;

namespace BrabeMex.MassCasualty
{
    public class EMT : CallaTixNPC, TelegramSystem.ILazyTelegram
    {
        /// <summary>
        /// These translation keys match the dialog fields below one to one, through
        /// GetEMTDialogTranslation.
        /// </summary>
        private const string NoTagTranslationKey = "mass_casualty_emt_no_tag";
        private const string CantWalkTranslationKey = "mass_casualty_emt_cant_walk";
        private const string CantHelpTagTranslationKey = "mass_casualty_emt_cant_help_tag";
        private const string RedSeatsTranslationKey = "mass_casualty_emt_red_seats";
        private const string AmbulanceGoneTranslationKey = "mass_casualty_emt_ambulance_gone";
        private const string NoAvailableSeatsTranslationKey = "mass_casualty_emt_no_available_seats";

        [SerializeField] private Animator animator;
        [SerializeField] private CanvasGroup dialogGroup;
        [SerializeField] private TextMeshProUGUI dialogText;

        public GameObject wheelChair;
        public GameObject stretcher;

        private Renderer chairRenderer;
        private Renderer stretcherRenderer;

        [SerializeField] private Material[] stretcherMaterials;
        [SerializeField] private SkinnedMeshRenderer bodyRenderer;

        [SerializeField] private AudioSource dialogAudioSource;
        [SerializeField] private VictimPlace victimTransportPlace;

        [SerializeField] private DialogOption dialogNoTag;
        [SerializeField] private DialogOption dialogCantWalk;
        [SerializeField] private DialogOption dialogCantHelpTag;
        [SerializeField] private DialogOption dialogRedSeats;
        [SerializeField] private DialogOption dialogAmbulanceGone;
        [SerializeField] private DialogOption dialogNoAvailableSeats;

        /// <summary>
        /// Exposed through GetState. Each phase of TransportVictimRoutine sets it before the step
        /// it names.
        /// </summary>
        private State state = State.WAITING;

        private Coroutine render_routine;

        public Animator GetAnimator => animator;

        public State GetState => state;

        protected override void Awake()
        {
            base.Awake();

            stretcherRenderer = stretcher.GetComponentInChildren<MeshRenderer>();
            chairRenderer = wheelChair.GetComponentInChildren<MeshRenderer>();
        }

        public void CallForTransport(Victim victim, Location location)
        {
            // A busy EMT ignores the call, so a second request during a transport is dropped, not
            // queued.
            if (busy)
                return;

            // Stopping every coroutine, including any running fade, and activating the object come
            // first, since Unity cannot start a coroutine on an inactive GameObject.
            StopAllCoroutines();
            gameObject.SetActive(true);

            StartCoroutine(TransportVictimRoutine(victim, location));
        }

        public void CallForSBAR(Victim victim)
        {
            if (busy)
                return;

            StartCoroutine(EnterSBARRoutine(victim));
        }

        public IEnumerator HandoffRoutine(Victim victim)
        {
            yield break;
        }


        public IEnumerator TransportVictimRoutine(Victim victim, Location location)
        {
            SetBusy(true);
            SetRenderingState(true);

            state = State.TO_PATIENT;

            if (PhotonNetwork.IsMasterClient)
            {
                // Only the master client subscribes Arrived and sets destinations. Other clients
                // run this same routine and wait on GetArrived for the same phases.
                navigator.onArrived.AddListener(Arrived);
                navigator.SetDestination(victim.transform);
            }

            yield return new WaitUntil(() => GetArrived());


            // The victim's current place is kept so that a failed seat search can restore it and a
            // refusal can tell whether a new seat was claimed.
            VictimPlace lastPlace = victim.CurrentPlace;

            victim.SetWorkingPlace(SimulationInstance.Instance?.GetAvailableSeat(location, victim));


            // These failed states must trigger a meaningful message to the player to inform them of their mistake
            Transform targetArea;
            // There are three outcomes. No seat may be found. The request may be refused, when the
            // victim has no tag or is sent to RED_SEATS but cannot move on its own (&& binds
            // before ||). Otherwise the transport succeeds.
            if (victim.WorkingPlace == null)
            {
                // The no-seat message depends on the ambulance: while it is away the player hears
                // that it is gone, otherwise that no seats are free.
                if (SimulationInstance.Instance.ambulance.Busy)
                    yield return StartCoroutine(EMTError(dialogAmbulanceGone));
                else
                    yield return StartCoroutine(EMTError(dialogNoAvailableSeats));

                victim.PlaceFail();
                targetArea = CallaTixManager.instance.GetWaitingArea(location, victim);
                victim.SetWorkingPlace(lastPlace);
            }
            else if (victim.CurrentTag == TriageTag.NONE || location == Location.RED_SEATS && !victim.canMoveOnOwn)
            {
                // A refused victim gives back the seat just claimed for it (every client runs this).
                if (victim.WorkingPlace != lastPlace)
                    victim.WorkingPlace.SetOccupied(null);
                yield return StartCoroutine(EMTError(victim.CurrentTag == TriageTag.NONE ? dialogNoTag : dialogCantWalk));
            }
            else
            {
                if (victim.CurrentPlace != null)
                    victim.CurrentPlace.Remove(victim);

                targetArea = victim.WorkingPlace.transform;

                state = State.PLACE_PATIENT;

                Transform formerVictimParent = victim.transform.parent;
                // Parenting the victim to the EMT makes it follow the EMT's movement. Its Obstacle
                // is disabled for the carry.
                victim.transform.parent = transform;
                victim.Obstacle.enabled = false;
                // requiresStretcher chooses lying or sitting, both on the transport place here and
                // on the seat at arrival.
                if (victim.requiresStretcher)
                    victimTransportPlace.Lay(victim);
                else
                    victimTransportPlace.Sit(victim);

                state = State.BRING_PATIENT_TO_AREA;
                if (PhotonNetwork.IsMasterClient)
                {
                    navigator.SetDestination(targetArea);
                }
                Debug.Log($"try place {victim} in {victim.WorkingPlace}: start");
                yield return new WaitUntil(() => GetArrived());
                Debug.Log($"try place {victim} in {victim.WorkingPlace}: arrived");

                state = State.REMOVE_PATIENT;
                victimTransportPlace.Remove(victim);

                // The original parent is restored before the victim is seated in its working
                // place.
                victim.transform.parent = formerVictimParent;
                // currentLocation becomes the requested location only when a working place exists.
                // Otherwise the victim counts as being in PATIENT_WAITING_AREA.
                if (victim.WorkingPlace != null)
                {
                    if (!victim.requiresStretcher)
                        victim.WorkingPlace.Sit(victim);
                    else
                        victim.WorkingPlace.Lay(victim);

                    victim.currentLocation = location;
                }
                else
                {
                    victim.transform.parent = formerVictimParent;
                    victim.currentLocation = Location.PATIENT_WAITING_AREA;
                }
            }

            // Every outcome clears the transporting flag before the EMT walks back.
            victim.SetTransporting(false);

            state = State.RETURN_TO_WAITING;
            if (PhotonNetwork.IsMasterClient)
            {
                navigator.SetDestination(CallaTixManager.instance.GetEMTWaitingArea);
            }

            yield return new WaitUntil(() => GetArrived());

            // wait
            state = State.WAITING;
            // Arrived was subscribed only on the master client, so only that client removes the
            // listener.
            if (PhotonNetwork.IsMasterClient)
            {
                navigator.onArrived.RemoveListener(Arrived);
            }

            // The EMT becomes available for new calls before its fade-out finishes.
            SetBusy(false);
            SetRenderingState(false);
        }

        /// <summary>
        /// Maps a DialogOption to a translation by reference. dialogCantWalk yields the key
        /// mass_casualty_emt_cant_walk with its response text as fallback. An unmatched option
        /// yields its response as plain text, and null yields empty plain text.
        /// </summary>
        private VXRLTranslation GetEMTDialogTranslation(DialogOption dialog)
        {
            if (dialog == null)
                return VXRLTranslation.AsPlainText(string.Empty);

            string translationKey = null;
            if (dialog == dialogNoTag)
                translationKey = NoTagTranslationKey;
            else if (dialog == dialogCantWalk)
                translationKey = CantWalkTranslationKey;
            else if (dialog == dialogCantHelpTag)
                translationKey = CantHelpTagTranslationKey;
            else if (dialog == dialogRedSeats)
                translationKey = RedSeatsTranslationKey;
            else if (dialog == dialogAmbulanceGone)
                translationKey = AmbulanceGoneTranslationKey;
            else if (dialog == dialogNoAvailableSeats)
                translationKey = NoAvailableSeatsTranslationKey;

            string fallbackText = dialog.response ?? string.Empty;
            if (string.IsNullOrEmpty(translationKey))
                return VXRLTranslation.AsPlainText(fallbackText);

            return new VXRLTranslation(translationKey)
            {
                FallbackText = fallbackText
            };
        }

        IEnumerator EMTError(DialogOption dialog)
        {
            // The text is translated immediately and faded in over 1.5 seconds while the clip
            // plays.
            VXRLTranslationHandler.TranslateImmediate(dialogText, GetEMTDialogTranslation(dialog));
            dialogGroup.LeanAlpha(1, 1.5f);

            if (dialog.responseClip != null)
            {
                dialogAudioSource.PlayOneShot(dialog.responseClip);
                animator.SetTrigger("startTalking");
                // Waiting until the source reports playing keeps the loop below from ending before
                // playback starts.
                yield return new WaitUntil(() => dialogAudioSource.isPlaying);

                float talkWeight = 0f;
                while (dialogAudioSource.isPlaying)
                {
                    // Only the lowest of the 128 spectrum bins is used, scaled by 15 and eased
                    // with a 0.85 lerp. Starting from 0 with a bin value of 0.02, the target is
                    // 0.3 and talkWeight becomes 0.255.
                    float[] samples = new float[128];
                    dialogAudioSource.GetSpectrumData(samples, 0, FFTWindow.Rectangular);
                    talkWeight = Mathf.Lerp(talkWeight, samples[0] * 15, .85f);
                    animator.SetFloat("talkWeight", talkWeight);

                    yield return null;
                }
                animator.SetTrigger("stopTalking");
                yield return new WaitForSeconds(0.1f);
            }
            else
            {
                // Without a clip, the text stays up for a fixed 3 seconds.
                yield return new WaitForSeconds(3f);
            }
            // The fade-out is started but not waited for, so the caller resumes at once.
            dialogGroup.LeanAlpha(0, 1f);
        }

        public void SetRenderingState(bool doRender)
        {
            // The running fade is stopped first, so a fade-in and a fade-out never write opacity
            // at the same time.
            if (render_routine != null)
                StopCoroutine(render_routine);
            if (doRender)
                render_routine = StartCoroutine(StartRenderCoroutine());
            else
                render_routine = StartCoroutine(StopRenderCoroutine());
        }

        private IEnumerator StartRenderCoroutine()
        {
            // Fading starts from the body's current opacity, so an interrupted fade continues from
            // where it stopped. Opacity rises by elapsed seconds, so a fade from 0 to 1 takes
            // about one second.
            float currentAlpha = bodyRenderer.material.GetFloat("_Opacity");

            while (currentAlpha < 1)
            {
                currentAlpha += Time.deltaTime;
                float currentValue = currentAlpha;

                bodyRenderer.material.SetFloat("_Opacity", currentValue);
                chairRenderer.material.SetFloat("_Opacity", currentValue);
                foreach (Material material in stretcherMaterials)
                {
                    material.SetFloat("_Opacity", currentValue);
                }

                yield return new WaitForEndOfFrame();
            }

            render_routine = null;
        }

        private IEnumerator StopRenderCoroutine()
        {
            // Uses the same stepping as the fade-in, lowering opacity by elapsed time until it
            // reaches 0 or below.
            float currentAlpha = bodyRenderer.material.GetFloat("_Opacity");

            while (currentAlpha > 0)
            {
                currentAlpha -= Time.deltaTime;
                float currentValue = currentAlpha;

                bodyRenderer.material.SetFloat("_Opacity", currentValue);
                chairRenderer.material.SetFloat("_Opacity", currentValue);
                foreach (Material material in stretcherMaterials)
                {
                    material.SetFloat("_Opacity", currentValue);
                }

                yield return new WaitForEndOfFrame();
            }

            render_routine = null;
        }

        public void StartInteractionRPC()
        {
            SetBusy(true);
        }

        public void ExitInteractionRPC()
        {
            SetBusy(false);
        }

        public IEnumerator EnterSBARRoutine(Victim victim)
        {
            yield return null;
        }

        public void LazyRegister()
        {
        }

        [System.Serializable]
        public enum Type
        {
            Transport,
            Treatment
        }

        /// <summary>
        /// The phases of a transport, in order. WAITING is both the start state and the end state.
        /// </summary>
        public enum State
        {
            WAITING, TO_PATIENT, PLACE_PATIENT, BRING_PATIENT_TO_AREA, REMOVE_PATIENT, RETURN_TO_WAITING
        }

    }
}
