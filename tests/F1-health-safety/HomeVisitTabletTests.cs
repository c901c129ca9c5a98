using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The home visit tablet: the creator's tablet takes the house's events off the bus and hands
    // each to its page (notifications listed with an unread badge, case switches to the case
    // page); opening a page shows it; every button taps.
    public class HomeVisitTabletTests : HealthSafetyRun
    {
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
            tap.clip = AudioClip.Create("Tap", 4410, 1, 44100, false);
            Set(tablet, "headerPageTitle", header);
            Set(tablet, "tabletTouchAudioSource", tap);

            var notes = Child<HVNotesPage>(go, "Notes Page");
            var notesUi = new GameObject("Notes UI");
            notesUi.SetActive(false);
            Set(notes, "pageID", "Notes_Page");
            Set(notes, "pageUIParent", notesUi);
            var notifications = Child<HVNotificationsPage>(go, "Notifications Page");
            var entry = Inactive("Entry");
            entry.AddComponent<NotificationEntry>().entryText = Child<TextMeshProUGUI>(entry, "Entry Text");
            var content = new GameObject("Content").transform;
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
            Assert.Equal(1, content.childCount);
            Assert.True(badge.activeSelf);
            Assert.Equal("1", Get<TextMeshProUGUI>(notifications, "unreadNotificationCountInHeader").text);
            Assert.True(Get<GameObject>(caseInfo, "childCaseParent").activeSelf);
            Assert.False(Get<GameObject>(caseInfo, "noSelectedCaseDisclaimer").activeSelf);
        }
    }
}
