using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: the tablet/phone's messages page and pop-up notifications.
    public class PhoneTests : EngineRun
    {
        static void Set(object target, string field, object value) =>
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);

        static TextMeshProUGUI Text(string name) => new GameObject(name).AddComponent<TextMeshProUGUI>();

        [Fact]
        public void MessagesFillTheirSlotsAndCountAsUnreadUntilThePageOpens()
        {
            var page = new GameObject("Messages").AddComponent<MessagesPage>();
            var entries = new List<MessageEntry>();
            for (int i = 0; i < 3; i++)
            {
                var entry = new GameObject("Entry " + i).AddComponent<MessageEntry>();
                entry.senderText = Text("Sender");
                entry.entryText = Text("Body");
                entry.gameObject.SetActive(false);
                entries.Add(entry);
            }
            var count = Text("Unread");
            var badge = new GameObject("Badge");
            badge.SetActive(false);
            Set(page, "messageEntries", entries);
            Set(page, "unreadMessageCountInHeader", count);
            Set(page, "messageNumberIndentifierInHeader", badge);

            page.RecieveNotification(2, "Meet at the lab", "Dr. Vale");
            page.RecieveNotification(0, "Bring gloves", "Nurse");

            Assert.True(entries[2].gameObject.activeSelf);
            Assert.Equal("Meet at the lab", entries[2].entryText.text);
            Assert.Equal("Dr. Vale", entries[2].senderText.text);
            Assert.False(entries[1].gameObject.activeSelf);
            Assert.Equal("2", count.text);
            Assert.True(badge.activeSelf);

            page.OnOpenPage();
            Assert.Equal("0", count.text);
            Assert.False(badge.activeSelf);
        }

        [Fact]
        public void NotificationShowsItsTextInTheListAndClosesAfterItsTime()
        {
            // The template is a prefab: kept under an inactive parent, it never runs itself.
            var prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            var template = new GameObject("Notification").AddComponent<Notification>();
            template.transform.SetParent(prefabs.transform);
            var templateText = Text("Text");
            templateText.transform.SetParent(template.transform);
            Set(template, "tmp", templateText);
            var list = new GameObject("Notifications").AddComponent<VerticalLayoutGroup>();
            var manager = new GameObject("Notification manager").AddComponent<NotificationManager>();
            Set(manager, "group", list);
            manager.template = template;

            manager.Message("Saved", 0.5f);
            var shown = list.GetComponentInChildren<TextMeshProUGUI>();
            Assert.Equal("Saved", shown.text);
            var notification = Object.FindObjectsByType<Notification>(FindObjectsSortMode.None);
            Assert.Single(notification);
            bool closed = false;
            notification[0].onClose = new UnityEngine.Events.UnityEvent();
            notification[0].onClose.AddListener(() => closed = true);

            EngineLoop.Run(20);
            Assert.False(closed);
            EngineLoop.Run(20);
            Assert.True(closed);
            EngineLoop.Run(70);
            Assert.Empty(Object.FindObjectsByType<Notification>(FindObjectsSortMode.None));
        }
    }
}
