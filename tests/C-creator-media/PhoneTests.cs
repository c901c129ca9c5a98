/*
 * Builds the phone's messages page, the pop-up notification list and the notifications page from
 * bare objects, with private fields set by reflection. The tests then check three things: which
 * slot a message fills and how the unread count and badge track it, how long a pop-up lives, and
 * which icon each notification type gets.
 */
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
        /// <summary>
        /// GetType().GetField with NonPublic only finds private fields declared on the runtime type
        /// itself. Every field set here must therefore belong to that class and not to a base
        /// class.
        /// </summary>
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
                // Every slot starts inactive, so a slot that turns active shows exactly where a
                // message landed.
                entry.gameObject.SetActive(false);
                entries.Add(entry);
            }
            var count = Text("Unread");
            var badge = new GameObject("Badge");
            badge.SetActive(false);
            Set(page, "messageEntries", entries);
            Set(page, "unreadMessageCountInHeader", count);
            Set(page, "messageNumberIndentifierInHeader", badge);

            // The first argument picks the slot. Slot 2 gets the text and sender, slot 1 stays
            // hidden, and two calls make the unread count "2" with the badge shown.
            page.RecieveNotification(2, "Meet at the lab", "Dr. Vale");
            page.RecieveNotification(0, "Bring gloves", "Nurse");

            Assert.True(entries[2].gameObject.activeSelf);
            Assert.Equal("Meet at the lab", entries[2].entryText.text);
            Assert.Equal("Dr. Vale", entries[2].senderText.text);
            Assert.False(entries[1].gameObject.activeSelf);
            Assert.Equal("2", count.text);
            Assert.True(badge.activeSelf);

            // Opening the page clears the unread count to "0" and hides the badge.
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

            // Message clones the template into the list with a 0.5-second lifetime. The clone is
            // found afterwards and is the only Notification in the scene, because the template
            // sits under an inactive parent.
            manager.Message("Saved", 0.5f);
            var shown = list.GetComponentInChildren<TextMeshProUGUI>();
            Assert.Equal("Saved", shown.text);
            var notification = Object.FindObjectsByType<Notification>(FindObjectsSortMode.None);
            Assert.Single(notification);
            bool closed = false;
            // A fresh UnityEvent is assigned to onClose so that only this listener is counted, and
            // it is attached after Message because the clone exists only from then on.
            notification[0].onClose = new UnityEngine.Events.UnityEvent();
            notification[0].onClose.AddListener(() => closed = true);

            // The test relies on 20 frames falling short of the 0.5-second lifetime and 40 frames
            // going past it.
            EngineLoop.Run(20);
            Assert.False(closed);
            EngineLoop.Run(20);
            Assert.True(closed);
            // Further frames let the closing notification finish and be destroyed, after which no
            // Notification is left in the scene.
            EngineLoop.Run(70);
            Assert.Empty(Object.FindObjectsByType<Notification>(FindObjectsSortMode.None));
        }

        [Fact]
        public void ForensicsNotificationsTakeTheirTypesIcon()
        {
            var page = new GameObject("Notifications page").AddComponent<NotificationsPage>();
            var entries = new List<NotificationEntry>();
            for (int i = 0; i < 2; i++)
            {
                var entry = new GameObject("Entry " + i).AddComponent<NotificationEntry>();
                entry.entryIcon = new GameObject("Icon").AddComponent<Image>();
                entry.entryText = Text("Body");
                entries.Add(entry);
            }
            var witness = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            var caseInfo = Sprite.Create(new Texture2D(2, 2), new Rect(0, 0, 2, 2), Vector2.zero);
            Set(page, "notificationEntries", entries);
            Set(page, "unreadNotificationCountInHeader", Text("Unread"));
            Set(page, "notificationNumberIndentifierInHeader", new GameObject("Badge"));
            Set(page, "witnessNotificationSprite", witness);
            Set(page, "caseInfoNotificationSprite", caseInfo);

            // The type picks the sprite, witness or case info, and the index picks the slot, so
            // entry 0 shows the witness icon and entry 1 the case-info icon.
            page.RecieveNotification(NotificationType.WitnessTestimony, 0, "A neighbour heard a shout");
            page.RecieveNotification(NotificationType.CaseInfo, 1, "Victim identified");

            Assert.Same(witness, entries[0].entryIcon.sprite);
            Assert.Same(caseInfo, entries[1].entryIcon.sprite);
            Assert.Equal("A neighbour heard a shout", entries[0].entryText.text);
        }
    }
}
