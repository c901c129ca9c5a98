/*
 * Holds one float stat, clamped between Min and Max and rounded, and shows it on an optional
 * slider and text labels. It raises UnityEvents when the value reaches either bound, and when it
 * enters or leaves each configured sub-range. Every change goes through SetAmount or SetBounds.
 * When networkSynced is false these call the Logic methods directly; when it is true they send a
 * named telegram over the photonView, and LazyRegister binds those same names to the Logic
 * methods. On module entry the bounds are applied before the amount, so the slider range and clamp
 * are set first.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;
using Photon.Realtime;
using TelegramSystem;
using UnityEngine.Events;
using System;
using TMPro;

[DisallowMultipleComponent]
public class StatBar : VXRLCallbacksPun, IPunOwnershipCallbacks, ILazyTelegram
{
    [Header("Stat Bar Settings")]
    [Tooltip("Determines the min and max amounts")]
    public float Min;
    public float Max = 100f;

    [SerializeField][Tooltip("Current stat value; clamped between min and max.")]
    float currentAmount = 100f;

    [SerializeField][Tooltip("How precise the values can be.")]
    private int decimalPlaces = 2;

    public bool setOnRoomEnter = true;
    
    [Header("Events")]
    [Tooltip("Invoked once when amount reaches minimum")]
    public UnityEvent OnStatDepleted;
    [Tooltip("Invoked once when amount reaches maximum")]
    public UnityEvent OnStatFull;

    public StatThresholdEvent[] extraThresholdEvents;

    /// <summary>
    /// Latches that stop OnStatDepleted and OnStatFull from firing on every update while the value
    /// sits at a bound. CheckThresholds clears each latch once the value leaves its bound.
    /// </summary>
    bool hasFiredDepleted = false;
    bool hasFiredFull = false;

    public bool networkSynced = false;

    public bool debugLogs = false;

    [Header("Ways to Represent the value")]
    [SerializeField]
    private Slider visualSlider;
    [SerializeField]
    TextMeshProUGUI visualTextUI;
    [SerializeField]
    TextMeshPro visualText;
    /// <summary>
    /// Rounds as well as clamps, so the serialized starting value obeys the same rules as
    /// SetAmountLogic. Awake updates no events or visuals.
    /// </summary>
    void Awake()
    {
        // Clamp on awake
        currentAmount = MathF.Round(Mathf.Clamp(currentAmount, Min, Max), decimalPlaces);

    }

    public override void OnModuleJoinedAndEntered(VXRLModuleInfo module)
    {
        // Pushes the inspector bounds and value through the normal set paths. With networkSynced
        // set, both are sent out on entry with RpcTarget.AllBuffered instead of being applied
        // here.
        if (setOnRoomEnter)
        {
            Vector2 boundsVector = new Vector2(Min, Max);
            SetBounds(boundsVector);
            SetAmount(currentAmount);
        }
    }

    public float CurrentAmount => currentAmount;

    /// <summary>
    /// Adds an amount to the current value of the stat.
    /// </summary>
    public void AddAmount(float amount)
    {
        if (debugLogs)
        {
            Debug.Log("SET ADD: " + amount);
        }

        SetAmount(currentAmount + amount);
    }

    public void SubtractAmount(float amount)
    {
        if (debugLogs)
        {
            Debug.Log("SET SUBTRACT: " + amount);
        }
        SetAmount(currentAmount - amount);
    }

    /// <summary>
    /// When networkSynced is true, nothing changes locally in this call. currentAmount updates only
    /// when the NetworkSetAmount telegram reaches SetAmountLogic.
    /// </summary>
    public void SetAmount(float newAmount)
    {
        if (networkSynced)
        {
            SetAmountNetworked(newAmount);

        }
        else
        {
            SetAmountLogic(newAmount);
        }
    }

    void SetAmountLogic(float newAmount)
    {
        // Clamps first, then rounds with MathF.Round, which rounds midpoints to even. With Min 0,
        // Max 100 and decimalPlaces 2, 150 becomes 100 and 33.456 becomes 33.46.
        currentAmount = MathF.Round(Mathf.Clamp(newAmount, Min, Max), decimalPlaces);

        if (debugLogs)
        {
            Debug.Log("SET TO: " + currentAmount);
        }

        if (visualSlider)
        {
            visualSlider.value = currentAmount;
        }

        if (visualText)
        {
            visualText.text = currentAmount.ToString();
        }

        if (visualTextUI)
        {
            visualTextUI.text = currentAmount.ToString();
        }

        // Runs after the value and displays are updated, so listeners read the new CurrentAmount.
        CheckThresholds();
    }


    public void SetBounds(Vector2 bounds)
    {
        if (networkSynced)
        {
            if (debugLogs)
            {
                Debug.Log("SET BOUNDS: " + bounds);
            }
            SetBoundsNetworked(bounds);
        }
        else
        {
            SetBoundsLogic(bounds);
        }
    }

    /// <summary>
    /// Clamps the current value into the new range but does not round it, refresh the text labels
    /// or run CheckThresholds. The next SetAmountLogic call handles those.
    /// </summary>
    void SetBoundsLogic(Vector2 newBounds)
    {
        Min = newBounds.x;
        Max = newBounds.y;
        // keep the bar in its new range
        if (currentAmount < Min) currentAmount = Min;
        if (currentAmount > Max) currentAmount = Max;

        if (debugLogs)
        {
            Debug.Log("BOUNDS SET: " + newBounds);
        }

        if (visualSlider)
        {
            visualSlider.maxValue = Max;
            visualSlider.minValue = Min;
        }
    }

    void SetAmountNetworked(float newAmount)
    {
        // The telegram name and argument type must match the registration in LazyRegister. The
        // value is sent unclamped, and each receiver clamps it in SetAmountLogic.
        photonView.SendTelegram("NetworkSetAmount", RpcTarget.AllBuffered, new object[] { newAmount });

    }

    void SetBoundsNetworked(Vector2 newBounds)
    {
        photonView.SendTelegram("NetworkSetBounds", RpcTarget.AllBuffered, new object[] { newBounds });
    }

    /// <summary>
    /// Uses &lt;= and &gt;=, so a value clamped exactly onto a bound counts as reaching it. The
    /// else branches re-arm each latch only after the value moves strictly off that bound.
    /// </summary>
    void CheckThresholds()
    {
        // 1) DEPLETED (only fires once)
        if (currentAmount <= Min && !hasFiredDepleted)
        {
            OnStatDepleted?.Invoke();
            hasFiredDepleted = true;
        }
        // can only re-fire once we come back above Min
        else if (currentAmount > Min)
        {
            hasFiredDepleted = false;
        }

        // 2) FULL (only fires once)
        if (currentAmount >= Max && !hasFiredFull)
        {
            OnStatFull?.Invoke();
            hasFiredFull = true;
        }
        // can only re-fire once we drop below Max
        else if (currentAmount < Max)
        {
            hasFiredFull = false;
        }

        foreach (StatThresholdEvent thresholdevent in extraThresholdEvents)
        {
            
            // Each element's withinThreshold flag persists between calls, so thresholdInRange
            // fires once on entering subMin..subMax (inclusive), followed by one exit event. With
            // 20..50: 30 fires in-range, then 10 fires subceeded; a later jump from 10 straight to
            // 60 fires neither, because the value was never marked inside.
            if (currentAmount >= thresholdevent.subMin && currentAmount <= thresholdevent.subMax && !thresholdevent.withinThreshold)
            {
                thresholdevent.thresholdInRange.Invoke();
                thresholdevent.withinThreshold = true;
            }
            if(currentAmount < thresholdevent.subMin && thresholdevent.withinThreshold)
            {
                thresholdevent.thresholdSubceededRange.Invoke();
                thresholdevent.withinThreshold = false;
            }
            if (currentAmount > thresholdevent.subMax && thresholdevent.withinThreshold)
            {
                thresholdevent.thresholdExceededRange.Invoke();
                thresholdevent.withinThreshold = false;
            }
        }
    }

    /// <summary>
    /// The three ownership callbacks take no action here.
    /// </summary>
    public void OnOwnershipRequest(PhotonView targetView, Player requestingPlayer)
    {
    }

    public void OnOwnershipTransfered(PhotonView targetView, Player previousOwner)
    {
    }

    public void OnOwnershipTransferFailed(PhotonView targetView, Player senderOfFailedRequest)
    {
    }

    /// <summary>
    /// Binds the two telegram names to the local Logic methods for this photonView.
    /// SetAmountNetworked and SetBoundsNetworked send under these names, so renaming one side
    /// requires renaming the other.
    /// </summary>
    public void LazyRegister()
    {
        Telegram.Register("NetworkSetAmount", photonView, new Action<float>(SetAmountLogic));
        Telegram.Register("NetworkSetBounds", photonView, new Action<Vector2>(SetBoundsLogic));
    }
}
