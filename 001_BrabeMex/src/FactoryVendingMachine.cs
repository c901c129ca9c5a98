/*
 * Runs a networked vending machine: dollar objects dropped into a trigger add credit, a letter
 * then a digit on the keypad picks one of nine slots, and a purchase spends credit and tells that
 * slot to dispense. Awake subscribes to each slot's completion event and to the level regulator's
 * completion event. Start waits for a Photon room before filling empty slots with
 * network-instantiated items. Button presses are ignored from a purchase until the slot reports
 * back through CompleteDispense. Each interaction restarts an inactivity timer that later resets
 * the display to the current credit.
 */
using System.Collections;
using System.Collections.Generic;
using Estrada;
using NaughtyAttributes;
using Photon.Pun;
using TMPro;
using UnityEngine;
using BrabeMex.Misc;

public class FactoryVendingMachine : MonoBehaviour
{
    /// <summary>
    /// A digit is only accepted once a letter is set, and ClearDisplay resets both flags together.
    /// </summary>
    bool hasLetterSelected = false;
    bool hasNumberSelected = false;

    string letterSlotValue;
    string numberSlotValue;

    [SerializeField] FactoryVendingSlot[] slots;
    public int amountOfDollarsInserted = 0;

    bool isDispensing;
    /// <summary>
    /// While set, further dollars entering the trigger are ignored and the inactivity reset is
    /// skipped.
    /// </summary>
    bool isPlayingDollarAnim;

    [SerializeField] TriggerDelegateObject moneyInsertTrigger;

    [Header("Display")]
    [SerializeField] TMP_Text letterNumberSelectionText;
    [SerializeField] TMP_Text descriptionSelectionText;
    [SerializeField] TMP_Text costSelectionText;
    [SerializeField] TMP_Text insufficientText;

    [Header("Dollar Anim")]
    [SerializeField] Transform dollarStartPoint;
    [SerializeField] Transform dollarEndPoint;
    [SerializeField] GameObject dollarPlaceholder;

    FactoryVendingSlot activelySelectedSlot;
    int activeSelectedCost;

    Coroutine blinkRoutine;
    /// <summary>
    /// Always two characters, letter then digit, with a space for a half not yet chosen;
    /// CheckSelectionResult matches on it.
    /// </summary>
    string letterNumberSelectionString = "  ";
    float blinkInterval = 0.5f;

    [Header("Spawnable Refs")]
    [SerializeField] ParticleSystem dollarParticle;
    [SerializeField] BoxCollider headTrigger;
    [SerializeField] LevelRegulator levelRegulator;

    [Header("Inactivity")]
    [SerializeField, Min(0.1f)] float inactivitySecondsToShowMoney = 6.5f;
    float _lastInteractionTime;
    Coroutine _inactivityRoutine;


    [Header("Audio")]
    [SerializeField] AudioSource buttonBeep;
    [SerializeField] AudioSource moneyInsertSound;

    void Awake()
    {
        foreach (var s in slots)
        {
            s.OnDispenseComplete += CompleteDispense;
        }

        moneyInsertTrigger.OnTriggerEnterEvent += HandleMoneyTriggerEnter;

        // Each prefab is registered under its own name, the same name SpawnItem passes to
        // PhotonNetwork.Instantiate.
        foreach (var s in slots)
        {
            if (s.itemPrefab)
            {
                PhotonNetwork.PrefabPool.RegisterPrefab(s.itemPrefab.name, s.itemPrefab);
            }
        }

        levelRegulator.OnCompleteLevel += RespawnItems;
    }

    void Start()
    {
        StartCoroutine(SpawnOnStart());
    }

    IEnumerator SpawnOnStart()
    {
        // The first fill waits until Photon is in a room and ready, since network instantiation
        // needs that.
        yield return new WaitUntil(() => PhotonNetwork.InRoom && PhotonNetwork.IsConnectedAndReady);
        RespawnItems();
    }

    void RespawnItems()
    {
        foreach (var s in slots)
        {
            if (s.isEmpty)
            {
                SpawnItem(s);
            }
        }
    }
    void SpawnItem(FactoryVendingSlot slot)
    {
        GameObject item = PhotonNetwork.Instantiate(slot.itemPrefab.name, slot.itemSpawnTransform.position, slot.itemSpawnTransform.rotation);
        slot.itemRb = item.GetComponent<Rigidbody>();
        // Kinematic and ungrabbable, the item rests at its spawn point until the slot's Dispense
        // turns physics on and allows both hands.
        slot.itemRb.isKinematic = true;

        if (item.GetComponent<MoneySoda>())
        {
            item.GetComponent<MoneySoda>().InitializeFromVendingMachine(levelRegulator, dollarParticle);
        }
        else if (item.GetComponent<AlgebraGlasses>())
        {
            item.GetComponent<AlgebraGlasses>().InitializeFromVendingMachine(headTrigger);
        }

        item.GetComponent<Autohand.Grabbable>().handType = Autohand.HandType.none;

        slot.isEmpty = false;
    }

    void HandleMoneyTriggerEnter(Collider other)
    {
        if (other.attachedRigidbody.gameObject.IsTaggedAs("Dollar") && !isPlayingDollarAnim)
        {
            MarkInteraction();
            int incomingValue = 1;
            moneyInsertSound.Play();

            // Checked only after the Dollar check passes; an object that also passes Dollar_Stack
            // counts as 5 instead of 1.
            if (other.attachedRigidbody.gameObject.IsTaggedAs("Dollar_Stack"))
            {
                incomingValue = 5;
            }

            isPlayingDollarAnim = true;
            other.attachedRigidbody.GetComponent<AlgebraDollar>().ReturnToObjectPool();

            // The display shows credit plus the incoming value at once, but
            // amountOfDollarsInserted only rises when the two-second tween ends; e.g. with 3
            // credited, a stack shows $8 right away and the field reaches 8 after the tween.
            DisplayMoneyAvailable(incomingValue);
            PlayDollarAnim(incomingValue);
        }
    }

    [Button()]
    void PlayDollarAnim(int incomingValue)
    {
        dollarPlaceholder.transform.position = dollarStartPoint.position;
        dollarPlaceholder.SetActive(true);
        LeanTween.move(dollarPlaceholder, dollarEndPoint, 2f).setOnComplete(() => OnDollarFinish(incomingValue));
    }

    void OnDollarFinish(int incomingValue)
    {
        dollarPlaceholder.SetActive(false);
        amountOfDollarsInserted += incomingValue;
        isPlayingDollarAnim = false;
    }

    public void HandleButtonPress(string incomingValue)
    {
        if (isDispensing)
        {
            return;
        }

        // A single character that is neither letter nor digit still beeps and restarts the
        // inactivity timer but selects nothing.
        if (incomingValue.Length != 1)
        {
            return;
        }

        MarkInteraction();
        buttonBeep.Play();

        if (char.IsLetter(incomingValue[0]))
        {
            SelectLetter(incomingValue);
        }
        else if (char.IsDigit(incomingValue[0]))
        {
            SelectNumber(incomingValue);
        }
    }

    void SelectLetter(string letter)
    {
        if (hasLetterSelected && letterSlotValue == letter)
        {
            return;
        }

        // A different letter after a full pair starts over and drops the old digit; with only a
        // letter chosen the letter is just replaced, and the same letter again leaves the
        // selection unchanged.
        if (hasLetterSelected && hasNumberSelected && letterSlotValue != letter)
        {
            ClearDisplay();
        }

        hasLetterSelected = true;
        letterSlotValue = letter;
        letterNumberSelectionString = letter[0].ToString() + letterNumberSelectionString[1].ToString();
        CheckSelectionResult();
    }

    void SelectNumber(string number)
    {
        if (!hasLetterSelected)
        {
            return;
        }

        if (hasNumberSelected && numberSlotValue == number)
        {
            return;
        }

        hasNumberSelected = true;
        numberSlotValue = number;
        // Replaces only the digit, so B2 followed by 3 becomes B3.
        letterNumberSelectionString = letterNumberSelectionString[0].ToString() + number[0].ToString();
        CheckSelectionResult();
    }

    void CheckSelectionResult()
    {
        UpdateDisplay();

        // Case-sensitive match mapping rows A to C and columns 1 to 3 onto slots 0 to 8 in row
        // order, e.g. B2 is slots[4]; a half selection such as "B " matches nothing.
        switch (letterNumberSelectionString)
        {
            case "A1":
                SelectSlot(slots[0]);
                break;
            case "A2":
                SelectSlot(slots[1]);
                break;
            case "A3":
                SelectSlot(slots[2]);
                break;
            case "B1":
                SelectSlot(slots[3]);
                break;
            case "B2":
                SelectSlot(slots[4]);
                break;
            case "B3":
                SelectSlot(slots[5]);
                break;
            case "C1":
                SelectSlot(slots[6]);
                break;
            case "C2":
                SelectSlot(slots[7]);
                break;
            case "C3":
                SelectSlot(slots[8]);
                break;
        }
    }

    void SelectSlot(FactoryVendingSlot selectedSlot)
    {
        if (!selectedSlot)
        {
            return;
        }

        MarkInteraction();

        insufficientText.gameObject.SetActive(false);

        activelySelectedSlot = selectedSlot;
        activeSelectedCost = selectedSlot.cost;

        VXRLTranslationHandler.Translate(descriptionSelectionText, selectedSlot.translationKey);
        costSelectionText.text = "$ " + selectedSlot.cost;

        // With too little credit, the warning appears and the cost blinks until the next display
        // update stops it.
        if (amountOfDollarsInserted < selectedSlot.cost)
        {
            insufficientText.gameObject.SetActive(true);
            blinkRoutine = StartCoroutine(BlinkText(costSelectionText));
        }
        else
        {
            // With enough credit but no item, only description and cost are shown and nothing is
            // spent.
            if (selectedSlot.HasItem)
            {
                amountOfDollarsInserted -= selectedSlot.cost;
                // Stays set until the slot's OnDispenseComplete reaches CompleteDispense, blocking
                // key presses meanwhile.
                isDispensing = true;
                LabReport.Instance.AddWithTimeStamp("Purchased " + descriptionSelectionText.text);
                selectedSlot.Dispense();
            }
        }
    }

    IEnumerator BlinkText(TMP_Text text)
    {
        bool visible = true;

        while (true)
        {
            // Flipping before the first wait hides the text at once, then it toggles every
            // blinkInterval seconds.
            visible = !visible;
            SetTextAlpha(text, visible ? 1f : 0f);
            yield return new WaitForSeconds(blinkInterval);
        }
    }

    void StopBlink()
    {
        if (blinkRoutine != null)
        {
            StopCoroutine(blinkRoutine);
            blinkRoutine = null;
        }

        // Full alpha is restored so a blink stopped mid-cycle never leaves the cost hidden.
        SetTextAlpha(costSelectionText, 1f);
    }

    void SetTextAlpha(TMP_Text text, float a)
    {
        Color c = text.color;
        c.a = a;
        text.color = c;
    }

    void UpdateDisplay()
    {
        letterNumberSelectionText.text = letterNumberSelectionString;
        StopBlink();
    }

    void ClearDisplay()
    {
        insufficientText.gameObject.SetActive(false);

        letterNumberSelectionString = "  ";
        VXRLTranslationHandler.Clear(descriptionSelectionText);
        costSelectionText.text = "";

        hasLetterSelected = false;
        hasNumberSelected = false;

        numberSlotValue = "";
        letterSlotValue = "";

        activelySelectedSlot = null;
        activeSelectedCost = 0;

        UpdateDisplay();
    }

    void DisplayMoneyAvailable(int amountToIncreaseBy)
    {
        ClearDisplay();
        // Callers pass the insert value not yet credited, or 0 to show the plain balance.
        VXRLTranslationHandler.Translate(descriptionSelectionText, "algebra_factory_money_inserted", $"${amountOfDollarsInserted + amountToIncreaseBy}");
    }

    void MarkInteraction()
    {
        _lastInteractionTime = Time.time;

        if (_inactivityRoutine != null)
        {
            StopCoroutine(_inactivityRoutine);
        }

        _inactivityRoutine = StartCoroutine(InactivityRoutine());
    }

    System.Collections.IEnumerator InactivityRoutine()
    {
        // Restarted by every MarkInteraction, so with the default 6.5 s, a last interaction at
        // time 10 lets the reset run at 16.5.
        while ((Time.time - _lastInteractionTime) < inactivitySecondsToShowMoney)
        {
            yield return null;
        }

        // A dispense or insert animation in progress skips the reset for this quiet period.
        if (isDispensing || isPlayingDollarAnim)
        {
            yield break;
        }

        ClearDisplay();
        DisplayMoneyAvailable(amountToIncreaseBy: 0);
        _inactivityRoutine = null;
    }

    void CompleteDispense(FactoryVendingSlot slot)
    {
        isDispensing = false;
        // After a purchase the display returns to the remaining credit.
        DisplayMoneyAvailable(0);
        MarkInteraction();
        activelySelectedSlot = null;
        activeSelectedCost = 0;
    }
}
