/*
 * Tests the home visit tablet as the creator of its networked view. Pages are listed on the tablet
 * and opened by their pageID string. The tablet's bus subscriptions send notification events to
 * the notifications page and case switches to the case info page. A button under the tablet plays
 * the tap sound even though the test wires nothing to it. The report test scores two flagged rows
 * against the one finding that is in the house. Each test builds its own tablet and runs two steps
 * before using it.
 */
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The home visit tablet: the creator's tablet takes the house's events off the bus and hands
    // each to its page (notifications listed with an unread badge, case switches to the case
    // page); opening a page shows it; every button taps; the report page's Submit scores the report.
    public class HomeVisitTabletTests : HealthSafetyRun
    {
        /// <summary>
        /// One notification and one case switch are published after the tablet is running, and each
        /// must reach the right page.
        /// </summary>
        [Fact]
        public void TheTabletHandsTheBusEventsToItsPages()
        {
            Room();
            var bus = new GameObject("Event Bus").AddComponent<EventAggregatorQueued>();
            var go = Inactive("Home Visit Tablet");
            go.AddComponent<PhotonView>().ViewID = 970;
            var tablet = go.AddComponent<HomeVisitTablet>();
            var button = Child<Button>(go, "Notes Button");
            var header = Child<TextMeshProUGUI>(go, "Header");
            var tap = go.AddComponent<AudioSource>();
            // The tap source needs a clip before isPlaying can be true; 4410 samples at 44100 Hz
            // is a tenth of a second, in mono.
            tap.clip = AudioClip.Create("Tap", 4410, 1, 44100, false);
            Set(tablet, "headerPageTitle", header);
            Set(tablet, "tabletTouchAudioSource", tap);

            var notes = Child<HVNotesPage>(go, "Notes Page");
            var notesUi = new GameObject("Notes UI");
            notesUi.SetActive(false);
            Set(notes, "pageID", "Notes_Page");
            Set(notes, "pageUIParent", notesUi);
            var notifications = Child<HVNotificationsPage>(go, "Notifications Page");
            // This inactive entry is the notifications page's entry prefab, and the one published
            // notification leaves exactly one child under content.
            var entry = Inactive("Entry");
            entry.AddComponent<NotificationEntry>().entryText = Child<TextMeshProUGUI>(entry, "Entry Text");
            var content = new GameObject("Content").transform;
            // The unread badge starts hidden and appears with the unread count once a notification
            // arrives.
            var badge = new GameObject("Badge");
            badge.SetActive(false);
            Set(notifications, "notificationEntryPrefab", entry);
            Set(notifications, "contentTransfom", content);
            Set(notifications, "unreadNotificationCountInHeader", Child<TextMeshProUGUI>(badge, "Count"));
            Set(notifications, "notificationNumberIndentifierInHeader", badge);
            var caseInfo = HomeVisitCaseTests.MakeCaseInfoPage();
            Set(tablet, "pages", new System.Collections.Generic.List<BaseTabletPage> { notes, notifications, caseInfo });
            go.SetActive(true);
            EngineLoop.Run(2);
            Assert.True(tablet.AmCreator);

            // No listener is added to the Notes Button here, yet clicking it plays the tap, so the
            // tablet hooks its child buttons itself.
            button.onClick.Invoke();
            Assert.True(tap.isPlaying);
            tablet.OpenPage("Notes_Page");
            Assert.True(notesUi.activeSelf);

            var note = ScriptableObject.CreateInstance<HVNotificationEvent>();
            note.message = "Child case";
            bus.Publish(note);
            var toChild = ScriptableObject.CreateInstance<HVCaseSwitchEvent>();
            toChild.newCaseType = HVCaseType.Child;
            bus.Publish(toChild);
            // Published events reach the pages inside the Publish calls; no engine step runs
            // before these checks.
            Assert.Equal(1, content.childCount);
            Assert.True(badge.activeSelf);
            Assert.Equal("1", Get<TextMeshProUGUI>(notifications, "unreadNotificationCountInHeader").text);
            Assert.True(Get<GameObject>(caseInfo, "childCaseParent").activeSelf);
            Assert.False(Get<GameObject>(caseInfo, "noSelectedCaseDisclaimer").activeSelf);
        }

        /// <summary>
        /// Closing hides the page's UI, and a later OpenPage with the same ID shows it again.
        /// </summary>
        [Fact]
        public void AClosedPageOpensAgain()
        {
            Room();
            new GameObject("Event Bus").AddComponent<EventAggregatorQueued>();
            var go = Inactive("Home Visit Tablet");
            go.AddComponent<PhotonView>().ViewID = 970;
            var tablet = go.AddComponent<HomeVisitTablet>();
            Set(tablet, "headerPageTitle", Child<TextMeshProUGUI>(go, "Header"));
            var notes = Child<HVNotesPage>(go, "Notes Page");
            var notesUi = new GameObject("Notes UI");
            Set(notes, "pageID", "Notes_Page");
            Set(notes, "pageUIParent", notesUi);
            Set(tablet, "pages", new System.Collections.Generic.List<BaseTabletPage> { notes });
            go.SetActive(true);
            EngineLoop.Run(2);

            tablet.OpenPage("Notes_Page");
            tablet.CloseCurrentPage();
            Assert.False(notesUi.activeSelf);
            tablet.OpenPage("Notes_Page");

            Assert.True(notesUi.activeSelf);
        }

        /// <summary>
        /// In the adult case both rows are flagged. The right finding, which is in the house,
        /// scores positive 1/1. There are no negative findings, so negative is 0/0. The wrong
        /// finding, which is not in the house, counts as 1 incorrect.
        /// </summary>
        [Fact]
        public void TheSubmitButtonScoresTheFlaggedFindingsOfTheCase()
        {
            Room();
            var bus = new GameObject("Event Bus").AddComponent<EventAggregatorQueued>();
            var go = Inactive("Home Visit Tablet");
            go.AddComponent<PhotonView>().ViewID = 970;
            var tablet = go.AddComponent<HomeVisitTablet>();
            Set(tablet, "tabletTouchAudioSource", go.AddComponent<AudioSource>());

            // The adult case's checklist: a finding that is in the house and one that is not.
            ReportableEntrySO Finding(bool correct)
            {
                // Every finding is an adult positive one; only isCorrect differs.
                var so = ScriptableObject.CreateInstance<ReportableEntrySO>();
                so.isAdultCase = so.isPositiveElement = true;
                so.isCorrect = correct;
                return so;
            }
            var right = Finding(true);
            var wrong = Finding(false);
            var house = new GameObject("House").AddComponent<HVRandomCase>();
            // The house holds a single reportable object, and it carries the correct finding.
            house.reportableObjects = new[] { Child<HVReportableObject>(house.gameObject, "Bruise") };
            house.reportableObjects[0].so = right;

            var page = Child<HVReportingPage>(go, "Reporting Page");
            var group = Child<ReportableSubjectGroup>(page.gameObject, "Skin");
            Set(group, "adultCaseEntryData", new System.Collections.Generic.List<ReportableEntrySO> { right, wrong });
            Set(group, "childCaseEntryData", new System.Collections.Generic.List<ReportableEntrySO>());
            // Builds one row with its button (using the frame as target graphic), an icon, a
            // status icon and a text that carries a translate component set up with an empty
            // translation.
            ReportableEntry Row(string name)
            {
                var row = Child<ReportableEntry>(group.gameObject, name);
                var rowButton = Child<Button>(row.gameObject, "Button");
                rowButton.targetGraphic = Child<Image>(row.gameObject, "Frame");
                var text = Child<TextMeshProUGUI>(row.gameObject, "Text");
                text.gameObject.AddComponent<VXRLTranslateOnEvent>().SetUpForCreatorToolkit(text, null, new VXRLTranslation(""));
                Set(row, "button", rowButton);
                Set(row, "entryIcon", Child<Image>(row.gameObject, "Icon"));
                Set(row, "entryText", text);
                Set(row, "addStatusIcon", Child<Image>(row.gameObject, "Status"));
                return row;
            }
            // One row for each of the two adult entries.
            group.reportableEntries = new[] { Row("Row 0"), Row("Row 1") };
            Set(page, "subjectGroups", new[] { group });
            Set(page, "contentRectTransform", Child<RectTransform>(page.gameObject, "Content"));
            Set(page, "randomCase", house);
            var results = new GameObject("Results");
            // The results stay hidden until a report is submitted.
            results.SetActive(false);
            Set(page, "resultsParent", results);
            foreach (var name in new[] { "positiveResultText", "negativeResultText", "incorrectResultText" })
                Set(page, name, Child<TextMeshProUGUI>(page.gameObject, name));
            // The page's Submit button, wired as the scene wires it.
            var submit = Child<Button>(page.gameObject, "Submit");
            submit.onClick.AddListener(tablet.SubmitReport);
            Set(tablet, "pages", new System.Collections.Generic.List<BaseTabletPage> { page });
            go.SetActive(true);
            EngineLoop.Run(2);

            var toAdult = ScriptableObject.CreateInstance<HVCaseSwitchEvent>();
            toAdult.newCaseType = HVCaseType.Adult;
            // The adult switch makes the page score the adult entries; the child list is empty.
            bus.Publish(toAdult);
            foreach (var row in group.reportableEntries)
                OnLoop(() => Get<Button>(row, "button").OnPointerClick(new PointerEventData(null)));
            OnLoop(() => submit.OnPointerClick(new PointerEventData(null)));

            Assert.True(results.activeSelf);
            Assert.Equal("1/1", Get<TMP_Text>(page, "positiveResultText").text);
            Assert.Equal("0/0", Get<TMP_Text>(page, "negativeResultText").text);
            Assert.Equal("1", Get<TMP_Text>(page, "incorrectResultText").text);
        }
    }
}
