/*
 * Drives one chapter's book, next book, audio and UI, with each action registered under a telegram
 * name. Showing the book requires the indicator to be on this chapter, and showing the next book
 * advances the indicator past it, so chapters unlock in order.
 */
using Photon.Pun;
using TelegramSystem;
using UnityEngine;

public class TKAM_Book_Networked : MonoBehaviour, ILazyTelegram {   [SerializeField]
    private int chapterNum;

    [SerializeField]
    private PhotonView photonView;

    [SerializeField]
    private GameObject book;

    [SerializeField]
    private GameObject nextBook;

    [SerializeField]
    private AudioSource audioSource;

    [SerializeField]
    private GameObject UI;

    [SerializeField]
    private IndicatorManager indicatorManager;

    public void LazyRegister() {
        Telegram.Register("SetBookActive", photonView, SetBookActive);
        Telegram.Register("SetNextBookActive", photonView, SetNextBookActive);
        Telegram.Register("PlayAudioSource", photonView, PlayAudioSource);
        Telegram.Register("SetUIActive", photonView, SetUIActive);    }

    public void SetBookActiveNetworked(bool active)
    {
        // Any other chapter leaves the book's state unchanged.
        if (indicatorManager.checkCurrentChapter(chapterNum))
        {
            SetBookActive(active);
        }
    }

    private void SetBookActive(bool active)
    {
        this.book.gameObject.SetActive(active);
    }

    public void SetNextBookActiveNetworked(bool active)
    {
        // Example: chapterNum 2 with the indicator at 2 moves it to 3 and shows the next book; a
        // repeat call finds 3 and does nothing.
        if (indicatorManager.checkNextChapter(chapterNum))
        {
            SetNextBookActive(active);
        }
    }

    private void SetNextBookActive(bool active)
    {
        this.nextBook.gameObject.SetActive(active);
    }

    public void PlayAudioSourceNetworked(bool active)
    {
        PlayAudioSource(active);
    }

    private void PlayAudioSource(bool active)
    {
        if (active)
        {
            audioSource.Play();
        } else
        {
            audioSource.Stop();
        }
    }

    public void SetUIActiveNetworked(bool active)
    {
        SetUIActive(active);
    }

    private void SetUIActive(bool active)
    {
        if (active)
        {
            // Opening marks objective chapterNum - 1 complete, so chapter 1 maps to objective 0;
            // closing only logs.
            VXRLModuleCompletion.CompleteObjective(chapterNum - 1);
            LabReport.Instance.AddWithTimeStamp("Student has opened chapter " + chapterNum.ToString());
        } else
        {
            LabReport.Instance.AddWithTimeStamp("Student has completed chapter " + chapterNum.ToString());
        }
        this.UI.SetActive(active);
    }
}
