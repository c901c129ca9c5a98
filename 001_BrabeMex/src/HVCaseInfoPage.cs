/*
 * Tablet page that shows either the adult or the child case sheet. Start stamps both sheets with
 * today's date as month name, day and year. HandlePageEvent runs the base handling first and then
 * reacts only to case-switch events. It hides the no-case notice and turns on the sheet for that
 * case, turning the other off and filling in the local Photon nickname. A case type other than
 * Adult or Child still hides the notice but changes neither sheet.
 */
using Photon.Pun;
using System;
using TMPro;
using UnityEngine;

public class HVCaseInfoPage : BaseTabletPage
{
    [SerializeField] private GameObject adultCaseParent;
    [SerializeField] private GameObject childCaseParent;

    [SerializeField] private TMP_Text playerNicknameAdultCaseText;
    [SerializeField] private TMP_Text playerNicknameChildCaseText;
    [SerializeField] private TMP_Text adultDateText;
    [SerializeField] private TMP_Text childDateText;

    [SerializeField] private GameObject noSelectedCaseDisclaimer;

    private void Start()
    {
        adultDateText.text = DateTime.Now.ToString("MMMM dd, yyyy");
        childDateText.text = adultDateText.text;
    }

    public override void HandlePageEvent(BaseTabletEvent incomingPageEvent)
    {
        base.HandlePageEvent(incomingPageEvent);

        if (incomingPageEvent is HVCaseSwitchEvent evt)
        {
            noSelectedCaseDisclaimer.SetActive(false);

            Debug.LogError($"{name} handled Case Switch Event: {evt.newCaseType}");

            if (evt.newCaseType == HVCaseType.Adult)
            {
                ActiveAdultPage();
            }
            else if (evt.newCaseType == HVCaseType.Child)
            {
                ActiveChildPage();
            }
        }
    }

    private void ActiveAdultPage()
    {
        // Falls back to an empty string when the nickname is null.
        playerNicknameAdultCaseText.text = PhotonNetwork.NickName ?? "";

        childCaseParent.SetActive(false);
        adultCaseParent.SetActive(true);
    }

    private void ActiveChildPage()
    {
        playerNicknameChildCaseText.text = PhotonNetwork.NickName ?? "";

        childCaseParent.SetActive(true);
        adultCaseParent.SetActive(false);
    }
}
