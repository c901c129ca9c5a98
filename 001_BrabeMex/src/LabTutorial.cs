/*
 * Shows a tutorial panel while a Player-tagged collider is inside a trigger and swaps it for a
 * small indicator when they leave. Trigger events only set queue flags; Update turns them into
 * open or close tweens, holding an open while a close animation runs and a close while an open
 * runs, so the two never overlap. The panel starts counted as open, so the first request that does
 * anything is a close.
 */
using Autohand;
using Newtonsoft.Json;
using Photon.Pun;
using UnityEngine;

public class LabTutorial : MonoBehaviour
{
    [SerializeField]
    private TriggerDelegateObject trigger;

    [SerializeField]
    private GameObject UI;

    [SerializeField]
    private GameObject tutorialIndicator;

    [SerializeField]
    private LeanTweenType closeUIType;

    [SerializeField]
    private LeanTweenType openUIType;

    private bool isOpen = true;
    private bool isOpening;
    private bool isClosing;
    private bool isClosed;
    private bool isQueueingOpen;
    private bool isQueueingClose;

    private void Start()
    {
        trigger.OnTriggerEnterEvent += EnterTrigger;
        trigger.OnTriggerExitEvent += ExitTrigger;
    }

    private void EnterTrigger(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            QueueOpenUI();
        }
    }

    private void ExitTrigger(Collider other)
    {
        if (other.CompareTag("Player"))
        {
            QueueCloseUI();
        }
    }

    private void Update()
    {
        // Open is checked first, so if both flags are set and nothing is closing, the open runs
        // and the close waits until FinishOpen clears isOpening.
        if (isQueueingOpen && !isClosing)
        {
            OpenUI();
            isQueueingOpen = false;
        }
        else if (isQueueingClose && !isOpening)
        {
            CloseUI();
            isQueueingClose = false;
        }
    }

    public void QueueOpenUI()
    {
        if (!isOpen && !isOpening)
        {
            isQueueingOpen = true;
        }
    }

    private void OpenUI()
    {
        isClosed = false;
        isOpening = true;
        UI.gameObject.SetActive(true);

        // The indicator shrinks over 0.4 s while the panel grows over 1 s; state only becomes open
        // when the longer panel tween completes.
        LeanTween.scale(tutorialIndicator, Vector3.zero, 0.4f).setEase(closeUIType);
        LeanTween.scale(UI, Vector3.one, 1f).setEase(openUIType).setOnComplete(() =>
        {
            FinishOpen();
        });
    }

    private void FinishOpen()
    {
        tutorialIndicator.SetActive(false);
        isOpening = false;
        isOpen = true;
    }

    public void QueueCloseUI()
    {
        if (!isClosed && !isClosing)
        {
            isQueueingClose = true;
        }
    }

    private void CloseUI()
    {
        isOpen = false;
        isClosing = true;
        tutorialIndicator.SetActive(true);

        LeanTween.scale(tutorialIndicator, Vector3.one, 0.4f).setEase(openUIType);
        LeanTween.scale(UI, Vector3.zero, 1f).setEase(closeUIType).setOnComplete(() =>
        {
            FinishClose();
        });
    }

    private void FinishClose()
    {
        UI.gameObject.SetActive(false);
        isClosing = false;
        isClosed = true;
    }
}
