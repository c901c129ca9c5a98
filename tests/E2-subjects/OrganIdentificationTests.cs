/*
 * Places organ cards and anatomy labels on networked place points in an offline Photon room and
 * checks which placements count. Card builds a grabbable card carrying organ data. Checker builds
 * a description spot whose local place event calls EnterOrgan. In the first test an
 * OrganCheckManager shows the hint once every checker is right. In the second, an AnatomyManager
 * steps through label boxes one at a time and raises complete after the last one.
 */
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
        /// <summary>
        /// Static and only ever incremented, so every PhotonView in this class gets a distinct ID,
        /// 41 first.
        /// </summary>
        static int viewId = 40;

        /// <summary>
        /// Cards are active from the start and carry a PhotonView for networked placing.
        /// </summary>
        static GameObject Card(string name, OrganData data)
        {
            var go = new GameObject(name);
            go.AddComponent<PhotonView>().ViewID = ++viewId;
            go.AddComponent<Grabbable>();
            go.AddComponent<OrganCardData>().data = data;
            return go;
        }

        /// <summary>
        /// The description spot is wired while inactive, then activated. Placing a card on it
        /// raises OnPlaceLocal, which calls EnterOrgan, so placement alone runs the check.
        /// </summary>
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

        /// <summary>
        /// Translation keys are built from the organ name, for example Lungs_name and Lungs_desc.
        /// </summary>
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
            // Two steps let both checkers and the manager start before any card is placed.
            EngineLoop.Run(2);

            var lungCard = Card("Lung card", lungs);
            var kidneyCard = Card("Kidney card", kidney);
            // The kidney card on the lung description is refused: the checker is not correct and
            // the card stays grabbable.
            lungSpot.Place(kidneyCard.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            Assert.False(lungCheck.correct);
            Assert.True(kidneyCard.GetComponent<Grabbable>().isGrabbable);
            // Clears both sides, the checker's record and the spot's hold, so another card can go
            // on the same spot.
            lungCheck.RemoveOrgan();
            lungSpot.Remove();

            lungSpot.Place(lungCard.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            Assert.True(lungCheck.correct);
            Assert.False(lungCard.GetComponent<Grabbable>().isGrabbable);
            // One right checker of two is not enough for the hint.
            Assert.False(hint.activeSelf);

            // The card refused earlier now goes to its own description and completes the set.
            kidneySpot.Place(kidneyCard.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            Assert.True(kidneyCheck.correct);
            Assert.True(hint.activeSelf);
        }

        // Labelling anatomy: one box shows at a time; checking moves on only when the box holds the
        // label named for its part, and the last right label completes the lesson.
        [Fact]
        public void LabelBoxesAdvanceOnlyOnTheRightLabel()
        {
            PhotonNetwork.OfflineMode = true;
            PhotonNetwork.CreateRoom("E2");
            Assert.True(EngineLoop.RunUntil(() => PhotonNetwork.InRoom, 10));
            var telegrams = new GameObject("TelegramSystem");
            telegrams.AddComponent<PhotonView>();
            telegrams.AddComponent<TelegramSystem.Telegram>();
            var boxes = new System.Collections.Generic.List<GameObject>();
            var spots = new System.Collections.Generic.List<PlacePointNetworked>();
            // Boxes are built active here; each checks against a target object named for its part.
            foreach (var part in new[] { "Heart", "Liver" })
            {
                var box = new GameObject(part + " box");
                box.AddComponent<PhotonView>().ViewID = ++viewId;
                var point = box.AddComponent<PlacePointNetworked>();
                var check = box.AddComponent<CheckAnatomy>();
                check.targetAnatomy = new GameObject(part);
                point.OnPlaceLocal = new UnityEvent();
                point.OnPlaceLocal.AddListener(check.PlaceLabel);
                boxes.Add(box);
                spots.Add(point);
            }
            var manager = new GameObject("Anatomy").AddComponent<AnatomyManager>();
            manager.anatomyBoxes = boxes;
            manager.complete = new UnityEvent();
            int completed = 0;
            manager.complete.AddListener(() => completed++);
            // After setup only the first box is shown.
            EngineLoop.Run(2);
            Assert.True(boxes[0].activeSelf);
            Assert.False(boxes[1].activeSelf);

            // These cards carry no OrganData; the heart and liver cards differ only by name.
            var liverCard = Card("Liver Card", null);
            spots[0].Place(liverCard.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            // Checking with the wrong label leaves the first box in place.
            manager.AnatomyIteration();
            Assert.True(boxes[0].activeSelf);
            boxes[0].GetComponent<CheckAnatomy>().RemoveLabel();
            spots[0].Remove();

            var heartCard = Card("Heart Card", null);
            spots[0].Place(heartCard.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            // The right label hides the box and the placed card and shows the next box.
            manager.AnatomyIteration();
            Assert.False(boxes[0].activeSelf);
            Assert.False(heartCard.activeSelf);
            Assert.True(boxes[1].activeSelf);
            EngineLoop.Run(1);

            // The liver card rejected from the first box fits the second. The last right label
            // raises complete once and hides that box.
            spots[1].Place(liverCard.GetComponent<Grabbable>());
            EngineLoop.Run(1);
            manager.AnatomyIteration();
            Assert.Equal(1, completed);
            Assert.False(boxes[1].activeSelf);
        }
    }
}
