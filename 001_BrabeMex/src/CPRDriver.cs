/*
 * Runs a CPR training sequence by walking through the states array in order. Each state is
 * compressions, rescue breathing or AED use. Update polls the matching listener every frame and
 * writes the state's feedback string to its text. Once that listener reaches its goal (compression
 * time, breath count or a DONE AED state), Update resets the listener and advances _stateIndex.
 * StartSimulation must be called before Update does anything. After the last state, the heartbeat
 * is re-enabled at 72 bpm, onEnd fires and the end text is shown.
 */
using System;
using System.Linq;
using Rhythm;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using NaughtyAttributes;

public class CPRDriver : MonoBehaviour
{
    /// <summary>
    /// Inspector settings for one step. The ShowIf attributes hide the fields that this step's type
    /// does not read, and tooFar and startDesc are each shared by two types.
    /// </summary>
    [Serializable]
    public class CPRState
    {
        [Serializable]
        public enum StateType
        {
            COMPRESSIONS,
            RESCUE_BREATHING,
            AED_USE
        }

        public StateType type;
        /// <summary>
        /// Must be assigned for every state, because ClearText and Update set enabled on it without
        /// a null check.
        /// </summary>
        [SerializeField] internal TMP_Text feedback;

        [AllowNesting] [ShowIf("type", StateType.COMPRESSIONS), TextArea]
        public float compDuration;

        [AllowNesting] [ShowIf("type", StateType.RESCUE_BREATHING), TextArea]
        public int breaths;

        [AllowNesting] [ShowIf("type", StateType.COMPRESSIONS), TextArea]
        public string tooSlow, tooFast, stayingAlive;

        [AllowNesting] [ShowIf(EConditionOperator.Or, "IsComp", "IsBreathe"), TextArea]
        public string tooFar;

        [AllowNesting] [ShowIf("type", StateType.RESCUE_BREATHING), TextArea]
        public string breathe, isBreathing, tooLong;

        [AllowNesting] [ShowIf("type", StateType.AED_USE), TextArea]
        public string clear;

        [AllowNesting] [ShowIf(EConditionOperator.Or, "IsComp", "IsAED"), TextArea]
        public string startDesc;

        /// <summary>
        /// These are the conditions named in the ShowIf attributes above; NaughtyAttributes looks
        /// them up by name.
        /// </summary>
        private bool IsComp() => type == StateType.COMPRESSIONS;
        private bool IsBreathe() => type == StateType.RESCUE_BREATHING;
        private bool IsAED() => type == StateType.AED_USE;
    }

    public CPRState[] states;

    [Header("Components")] [SerializeField]
    CompressionListener compressions;

    [SerializeField] BreathingListener breathing;
    [SerializeField] AEDListener aed;
    [SerializeField] Heartbeat heartbeat;

    [SerializeField] TMP_Text status;
    [SerializeField] string startText, endText;

    [SerializeField] UnityEvent onStart;
    [SerializeField] UnityEvent onEnd;

    /// <summary>
    /// A value equal to states.Length means the sequence is finished. _switching marks that a step
    /// has completed, and _hasStarted gates Update.
    /// </summary>
    private int _stateIndex = 0;
    private bool _switching = false;
    private bool _hasStarted = false;

    void Start()
    {
        Reset();
    }

    /// <summary>
    /// Hides every feedback text, shows startText, rewinds to the first state and resets the four
    /// components. Heartbeat.Reset also disables the heartbeat, which the finished-sequence check
    /// in Update relies on.
    /// </summary>
    public void Reset()
    {
        ClearText();
        status.text = startText;

        _stateIndex = 0;

        heartbeat.Reset();
        aed.Reset();
        breathing.Reset();
        compressions.Reset();

        _switching = false;
        _hasStarted = false;
    }

    private void ClearText()
    {
        foreach (var feedback in states.Select(state => state.feedback))
        {
            feedback.enabled = false;
        }
    }


    /// <summary>
    /// Reset runs before _hasStarted is set, so calling this mid-sequence starts again from the
    /// first state.
    /// </summary>
    public void StartSimulation()
    {
        Reset();
        _hasStarted = true;
        onStart.Invoke();
    }

    void Update()
    {
        if (!_hasStarted)
        {
            return;
        }

        // heartbeat.enabled doubles as a done-once flag: onEnd fires on the first finished frame
        // only, and later frames just return until Reset disables the heartbeat again.
        if (_stateIndex >= states.Length)
        {
            if (!heartbeat.enabled)
            {
                onEnd.Invoke();
                status.text = endText;
                heartbeat.enabled = true;
                heartbeat.bpm = 72;
                _switching = false;
            }

            return;
        }

        status.text = "";

        var state = states[_stateIndex];

        // Only Reset and the finished block clear _switching, so after the first completed step
        // ClearText runs every frame, hiding all texts before the current one is re-enabled below.
        if (_switching)
        {
            ClearText();
        }

        switch (state.type)
        {
            case CPRState.StateType.COMPRESSIONS:
                if (!compressions.enabled)
                {
                    compressions.enabled = true;
                }

                state.feedback.enabled = true;

                var feedState = compressions.GetState();

                var text = state.feedback;

                // Any CompState not listed here throws ArgumentOutOfRangeException.
                text.text = feedState switch
                {
                    CompressionListener.CompState.TOO_FAR => state.tooFar,
                    CompressionListener.CompState.TOO_FAST => state.tooFast,
                    CompressionListener.CompState.TOO_SLOW => state.tooSlow,
                    CompressionListener.CompState.STAYING_ALIVE => state.stayingAlive,
                    CompressionListener.CompState.NOT_STARTED => state.startDesc,
                    _ => throw new ArgumentOutOfRangeException()
                };

                // For example, compDuration 30 ends the step on the first frame CompressionTime
                // reaches 30. The listener is reset so a later compression step starts from zero.
                if (compressions.CompressionTime >= state.compDuration)
                {
                    compressions.Reset();

                    state.feedback.text = "";

                    _stateIndex++;
                    _switching = true;
                    state.feedback.enabled = true;
                    return;
                }


                break;
            case CPRState.StateType.RESCUE_BREATHING:
                if (!breathing.enabled)
                {
                    breathing.enabled = true;
                }

                state.feedback.enabled = true;
                var txt = state.feedback;

                // Checked in priority order: not close gives tooFar, close but not breathing gives
                // breathe, breathing too long gives tooLong, otherwise isBreathing.
                txt.text = !breathing.IsClose() ? state.tooFar :
                    !breathing.IsBreathing() ? state.breathe :
                    breathing.TooLong() && breathing.IsBreathing() ? state.tooLong :
                    !breathing.TooLong() && breathing.IsBreathing() ? state.isBreathing :
                    state.tooFar;

                // For example, breaths 2 advances on the frame Count reaches 2.
                if (breathing.Count >= state.breaths)
                {
                    breathing.Reset();

                    state.feedback.text = "";

                    _stateIndex++;
                    _switching = true;
                    return;
                }

                break;
            case CPRState.StateType.AED_USE:
                if (!aed.enabled)
                {
                    aed.enabled = true;
                }

                state.feedback.enabled = true;

                // Shows clear only while the AED reports CHARGING, and startDesc in every other
                // AED state.
                state.feedback.text = aed.State == AEDListener.AEDState.CHARGING ? state.clear : state.startDesc;


                // DONE is the only AED state that ends this step.
                if (aed.State == AEDListener.AEDState.DONE)
                {
                    aed.Reset();

                    state.feedback.text = "";

                    _stateIndex++;
                    _switching = true;
                    return;
                }

                break;
            default:
                throw new ArgumentOutOfRangeException();
        }
    }
}
