/*
 * Builds a tablet whose only page is a checklist holding one checkmark tied to a lock on a drawer,
 * plus an event manager whose first checklist task is already ticked. Publishing that task's
 * change through the queued event bus must reach the page, tick the checkmark, make the drawer
 * grabbable again and raise the page-closed notice exactly once.
 */
using Autohand;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Xunit;

namespace Program.Tests.CreatorMedia
{
    // Job: the EasyFlow tablet's checklist (EasyFlow_EventManager, EasyFlow_TabletManager, EasyFlow_ChecklistPage):
    // the scene ticks a task, the tablet's page checks it and unlocks what the task locked.
    public class ChecklistTests : EngineRun
    {
        [Fact]
        public void ATickedTaskIsCheckedOnTheTabletAndUnlocksItsDrawer()
        {
            CreatorRoom.Enter();
            var bus = new GameObject("Event bus").AddComponent<EventAggregatorQueued>();
            var drawer = new GameObject("Drawer").AddComponent<Grabbable>();
            drawer.isGrabbable = false;

            var go = new GameObject("Tablet");
            // The tablet stays inactive until its page, events and locks are set, so its
            // components start with them in place.
            go.SetActive(false);
            go.AddComponent<PhotonView>().ViewID = 970;
            var page = CreatorRoom.Part<EasyFlow_ChecklistPage>(go, "Checklist");
            page.ToDoRecieved = new UnityEvent();
            page.ToDo_PageOpen = new UnityEvent();
            page.ToDo_PageClosed = new UnityEvent();
            int closedNotices = 0;
            page.ToDo_PageClosed.AddListener(() => closedNotices++);
            page.checkLocks = new[] { new CheckLock { Checkmark = CreatorRoom.Part<Toggle>(go, "Task 1"), Lock = drawer.gameObject.AddComponent<XR_Interactable_Lock>() } };
            go.AddComponent<EasyFlow_TabletManager>().With("pages", new System.Collections.Generic.List<BaseTabletPage> { page });
            go.SetActive(true);

            var tick = ScriptableObject.CreateInstance<EasyFlow_ToDoTask>();
            tick.checkState = true;
            var events = new GameObject("Flow").AddComponent<EasyFlow_EventManager>();
            events.eventBus = bus;
            events.eventArray_Checklist = new[] { tick };
            // Two frames let every component start before the event is published; two more after
            // it let the queued bus deliver it.
            EngineLoop.Run(2);

            events.PublishEvent_ChecklistChange(0);
            EngineLoop.Run(2);
            Assert.True(page.checkLocks[0].Checkmark.isOn);
            Assert.True(drawer.isGrabbable);
            Assert.Equal(1, closedNotices);
        }
    }
}
