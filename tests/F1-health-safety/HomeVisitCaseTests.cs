using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using Xunit;

namespace Program.Tests.F1HealthSafety
{
    // The home visit: walking into the adult's or the child's part of the house switches the case;
    // the switch and its notification go out on the event bus, where a tablet that comes later
    // still finds them, and the case info page shows the case.
    public class HomeVisitCaseTests : HealthSafetyRun
    {
        [Fact]
        public void WalkingIntoACaseAreaSwitchesTheCaseOnce()
        {
            var bus = new GameObject("Event Bus").AddComponent<EventAggregatorQueued>();
            var toAdult = ScriptableObject.CreateInstance<HVCaseSwitchEvent>();
            toAdult.newCaseType = HVCaseType.Adult;
            var toChild = ScriptableObject.CreateInstance<HVCaseSwitchEvent>();
            toChild.newCaseType = HVCaseType.Child;
            var adultNote = ScriptableObject.CreateInstance<HVNotificationEvent>();
            adultNote.message = "Adult case";
            var childNote = ScriptableObject.CreateInstance<HVNotificationEvent>();
            childNote.message = "Child case";
            var adultArea = new GameObject("Adult Area").AddComponent<TriggerDelegateObject>();
            var childArea = new GameObject("Child Area").AddComponent<TriggerDelegateObject>();

            var go = Inactive("Case Switcher");
            var switcher = go.AddComponent<HVCaseSwitcher>();
            Set(switcher, "eventBus", bus);
            Set(switcher, "switchToAdultCaseEvent", toAdult);
            Set(switcher, "switchToChildCaseEvent", toChild);
            Set(switcher, "adultNotification", adultNote);
            Set(switcher, "childNotification", childNote);
            Set(switcher, "adultCaseTrigger", adultArea);
            Set(switcher, "childCaseTrigger", childArea);
            go.SetActive(true);
            EngineLoop.Run(1);

            var player = new GameObject("Player Body") { tag = "Player" }.AddComponent<CapsuleCollider>();
            var ball = new GameObject("Ball").AddComponent<SphereCollider>();
            adultArea.SendMessage("OnTriggerEnter", (Collider)ball);
            adultArea.SendMessage("OnTriggerEnter", (Collider)player);
            adultArea.SendMessage("OnTriggerEnter", (Collider)player);

            // The tablet subscribes later and is handed what was published before.
            var heard = new List<object>();
            bus.Subscribe<HVCaseSwitchEvent>(e => heard.Add(e));
            bus.Subscribe<HVNotificationEvent>(e => heard.Add(e));
            Assert.Equal(new object[] { toAdult, adultNote }, heard);

            PhotonNetwork.NickName = "Avery";
            var page = MakeCaseInfoPage();
            bus.Subscribe<HVCaseSwitchEvent>(page.HandlePageEvent);
            childArea.SendMessage("OnTriggerEnter", (Collider)player);

            Assert.Equal(new object[] { toAdult, adultNote, toChild, childNote }, heard);
            Assert.False(Get<GameObject>(page, "noSelectedCaseDisclaimer").activeSelf);
            Assert.True(Get<GameObject>(page, "childCaseParent").activeSelf);
            Assert.False(Get<GameObject>(page, "adultCaseParent").activeSelf);
            Assert.Equal("Avery", Get<TMP_Text>(page, "playerNicknameChildCaseText").text);
        }

        static HVCaseInfoPage MakeCaseInfoPage()
        {
            var go = Inactive("Case Info Page");
            var page = go.AddComponent<HVCaseInfoPage>();
            foreach (var name in new[] { "adultCaseParent", "childCaseParent", "noSelectedCaseDisclaimer" })
                Set(page, name, new GameObject(name));
            foreach (var name in new[] { "playerNicknameAdultCaseText", "playerNicknameChildCaseText", "adultDateText", "childDateText" })
                Set(page, name, Child<TextMeshProUGUI>(go, name));
            go.SetActive(true);
            EngineLoop.Run(1);
            return page;
        }
    }
}
