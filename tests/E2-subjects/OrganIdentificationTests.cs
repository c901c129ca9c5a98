using Autohand;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Program.Tests.E2Subjects
{
    // Job: organ identification. A wrong card on a description is refused and may be taken off;
    // the right one locks in, and the schematic's hint side appears once every checker is right.
    public class OrganIdentificationTests : EngineRun
    {
        static int viewId = 40;

        static GameObject Card(string name, OrganData data)
        {
            var go = new GameObject(name);
            go.AddComponent<PhotonView>().ViewID = ++viewId;
            go.AddComponent<Grabbable>();
            go.AddComponent<OrganCardData>().data = data;
            return go;
        }

        static (PlacePointNetworked, CheckOrgan) Checker(OrganData data)
        {
            var go = new GameObject(data.Organ + " description");
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = ++viewId;
            var point = go.AddComponent<PlacePointNetworked>();
            var check = go.AddComponent<CheckOrgan>();
            check.organData = data;
            check.textbox = new GameObject("Text").AddComponent<TextMeshProUGUI>();
            check.correctOrganSound = new GameObject("Right").AddComponent<AudioSource>();
            check.incorrectOrganSound = new GameObject("Wrong").AddComponent<AudioSource>();
            point.OnPlaceLocal = new UnityEvent();
            point.OnPlaceLocal.AddListener(check.EnterOrgan);
            go.SetActive(true);
            return (point, check);
        }

        static OrganData Data(string organ)
        {
            var d = ScriptableObject.CreateInstance<OrganData>();
            d.Organ = organ;
            d.OrganTranslationKey = organ + "_name";
            d.DescTranslationKey = organ + "_desc";
            return d;
        }

        [Fact]
        public void RightCardsLockInAndAllRightShowsTheHint()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            new GameObject("Lab Report").AddComponent<LabReport>();
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();

            var lungs = Data("Lungs");
            var kidney = Data("Kidney");
            var (lungSpot, lungCheck) = Checker(lungs);
            var (kidneySpot, kidneyCheck) = Checker(kidney);
            var hint = new GameObject("Hint");
            hint.SetActive(false);
            var manager = new GameObject("Organ check manager").AddComponent<OrganCheckManager>();
            manager.checkPlacements = new System.Collections.Generic.List<CheckOrgan> { lungCheck, kidneyCheck };
            manager.activateOnComplete = hint;
            EngineLoop.Run(2);

            var lungCard = Card("Lung card", lungs);
            var kidneyCard = Card("Kidney card", kidney);
            lungSpot.Place(kidneyCard.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            Assert.False(lungCheck.correct);
            Assert.True(kidneyCard.GetComponent<Grabbable>().isGrabbable);
            lungCheck.RemoveOrgan();
            lungSpot.Remove();

            lungSpot.Place(lungCard.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            Assert.True(lungCheck.correct);
            Assert.False(lungCard.GetComponent<Grabbable>().isGrabbable);
            Assert.False(hint.activeSelf);

            kidneySpot.Place(kidneyCard.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            Assert.True(kidneyCheck.correct);
            Assert.True(hint.activeSelf);
        }
    }
}
