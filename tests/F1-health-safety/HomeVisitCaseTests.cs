/*
 * Tests the home visit's case switching, its case findings and its memo tabs. The switcher watches
 * two trigger areas and publishes a switch event and then a notification on a queued event bus.
 * Subscribers added later are handed what was already published. The case info page subscribes to
 * switch events and shows the matching case with the player's nickname. The random case counts its
 * findings per case and kind on startup and shows or hides their answers. The memo tabs swap pages
 * at once but move the tabs over later steps.
 */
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
        /// <summary>
        /// Entering an area switches the case only when the collider is tagged Player, and entering
        /// the same case again publishes nothing more.
        /// </summary>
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

            // The player body carries the Player tag; the ball has no tag and is ignored.
            var player = new GameObject("Player Body") { tag = "Player" }.AddComponent<CapsuleCollider>();
            var ball = new GameObject("Ball").AddComponent<SphereCollider>();
            // SendMessage calls OnTriggerEnter directly, so no physics step is needed.
            adultArea.SendMessage("OnTriggerEnter", ball);
            adultArea.SendMessage("OnTriggerEnter", player);
            adultArea.SendMessage("OnTriggerEnter", player);

            // The tablet subscribes later and is handed what was published before.
            var heard = new List<object>();
            // Only one switch and one notification arrive, in publish order, which shows that the
            // ball and the repeated entry published nothing.
            bus.Subscribe<HVCaseSwitchEvent>(e => heard.Add(e));
            bus.Subscribe<HVNotificationEvent>(e => heard.Add(e));
            Assert.Equal(new object[] { toAdult, adultNote }, heard);

            // The nickname is set before the page is built, and it shows on the child case text.
            PhotonNetwork.NickName = "Avery";
            var page = MakeCaseInfoPage();
            bus.Subscribe<HVCaseSwitchEvent>(page.HandlePageEvent);
            // Handlers that are already subscribed get the child switch at once: the list grows to
            // four without an engine step, and the page turns to the child case.
            childArea.SendMessage("OnTriggerEnter", player);

            Assert.Equal(new object[] { toAdult, adultNote, toChild, childNote }, heard);
            Assert.False(Get<GameObject>(page, "noSelectedCaseDisclaimer").activeSelf);
            Assert.True(Get<GameObject>(page, "childCaseParent").activeSelf);
            Assert.False(Get<GameObject>(page, "adultCaseParent").activeSelf);
            Assert.Equal("Avery", Get<TMP_Text>(page, "playerNicknameChildCaseText").text);
        }

        /// <summary>
        /// The three kinds below give totals of adult positive 1, adult negative 1, child positive
        /// 1 and child negative 0, read after one step of the activated case.
        /// </summary>
        [Fact]
        public void TheFindingsAreCountedPerCaseAndTheirAnswersShowAfterTheReport()
        {
            var go = Inactive("Random Case");
            var randomCase = go.AddComponent<HVRandomCase>();
            var answers = new GameObject[3];
            var findings = new HVReportableObject[3];
            var kinds = new[] { (adult: true, positive: true), (adult: true, positive: false), (adult: false, positive: true) };
            for (int i = 0; i < 3; i++)
            {
                var so = ScriptableObject.CreateInstance<ReportableEntrySO>();
                so.isAdultCase = kinds[i].adult;
                so.isPositiveElement = kinds[i].positive;
                findings[i] = Child<HVReportableObject>(go, "Finding " + i);
                findings[i].so = so;
                answers[i] = new GameObject("Answer " + i);
                answers[i].SetActive(false);
                Set(findings[i], "answer", answers[i]);
            }
            randomCase.reportableObjects = findings;
            go.SetActive(true);
            EngineLoop.Run(1);

            Assert.Equal((1, 1, 1, 0), (randomCase.adultPositiveElementTotal, randomCase.adultNegativeElementTotal,
                randomCase.childPositiveElementTotal, randomCase.childNegativeElementTotal));
            // The answers start hidden; after-report shows all three, and pre-report hides them
            // again.
            randomCase.SetAllReportableObjectsToAfterReport();
            Assert.All(answers, a => Assert.True(a.activeSelf));
            randomCase.SetAllReportableObjectsToPreReport();
            Assert.All(answers, a => Assert.False(a.activeSelf));
        }

        /// <summary>
        /// A switch changes pages and tab colours within the same call, while the tabs slide
        /// between the two slots over later steps; a switch made during the slide is ignored.
        /// </summary>
        [Fact]
        public void TheMemoTabsSwitchPagesAndIgnoreClicksWhileTheySlide()
        {
            var go = Inactive("Memos");
            var memos = go.AddComponent<HVMemosUILogic>();
            var left = Child<Transform>(go, "Left Slot");
            left.position = new Vector3(-1, 0, 0);
            var right = Child<Transform>(go, "Right Slot");
            right.position = new Vector3(1, 0, 0);
            // Builds a tab whose rect sits under its own parent, with a separate page object, a
            // background image and a label.
            TabElement Tab(string name)
            {
                var parent = new GameObject(name + " Parent");
                parent.transform.SetParent(go.transform, false);
                var tab = new TabElement
                {
                    tabRect = Child<RectTransform>(parent, name),
                    associatedPage = new GameObject(name + " Page"),
                };
                tab.background = tab.tabRect.gameObject.AddComponent<UnityEngine.UI.Image>();
                tab.label = Child<TextMeshProUGUI>(tab.tabRect.gameObject, name + " Label");
                return tab;
            }
            var voice = Tab("Voice");
            var text = Tab("Text");
            Set(memos, "voiceTab", voice);
            Set(memos, "textTab", text);
            Set(memos, "leftTabPos", left);
            Set(memos, "rightTabPos", right);
            go.SetActive(true);
            EngineLoop.Run(1);
            Assert.True(voice.associatedPage.activeSelf);
            Assert.False(text.associatedPage.activeSelf);
            Assert.Equal(left.position, voice.tabRect.position);

            OnLoop(memos.SwitchToTextTab);
            Assert.True(text.associatedPage.activeSelf);
            Assert.False(voice.associatedPage.activeSelf);
            Assert.Equal(Color.white, text.background.color);
            Assert.Equal(Color.black, text.label.color);
            // Back to the voice tab before the slide ends: ignored.
            OnLoop(memos.SwitchToVoiceTab);
            Assert.True(text.associatedPage.activeSelf);

            // After 30 steps the slide is over: the tabs have traded slots, the text tab is back
            // to unit scale, and a switch to voice works again.
            EngineLoop.Run(30);
            Assert.Equal(left.position, text.tabRect.position);
            Assert.Equal(right.position, voice.tabRect.position);
            Assert.Equal(Vector3.one, text.tabRect.localScale);
            OnLoop(memos.SwitchToVoiceTab);
            Assert.True(voice.associatedPage.activeSelf);
            Assert.False(text.associatedPage.activeSelf);
        }

        /// <summary>
        /// Shared with the tablet tests: builds the page with its three parents and four text
        /// fields, activates it and runs one step, so the page is ready when returned.
        /// </summary>
        internal static HVCaseInfoPage MakeCaseInfoPage()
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
