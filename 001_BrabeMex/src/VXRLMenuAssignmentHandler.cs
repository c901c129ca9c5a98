/*
 * Builds the assignment page list from NexusAssignmentManager's assignments and, when one is
 * selected, rebuilds the item list from its lesson plan. Destroy and instantiate work is split
 * into batches that wait a frame after every 10 or 20 objects, so long lists are spread over
 * several frames. Each selection bumps a version counter; an older item population that sees the
 * counter change throws OperationCanceledException, which the launching method swallows, so only
 * the newest selection keeps adding items. GenerateAssignmentUI clicks the first page's button
 * when nothing has been selected yet.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Handles the structure and generation of the left-hand informational panel for a single Assignment.
/// </summary>
public class VXRLMenuAssignmentHandler : VXRLCallbacks
{
    /// <summary>
    /// The Button that enables the Assignment Item Panel. (Where tasks are listed).
    /// </summary>
    [SerializeField] private GameObject assignmentButton;

    /// <summary>
    /// The transform of the parent that should spawn in the Assignment Pages.
    /// </summary>
    [SerializeField] private Transform assignmentPrefabParent;

    /// <summary>
    /// The transform of the parent that should spawn in the Items of an Assignment.
    /// </summary>
    [SerializeField] private Transform assignmentItemPrefabParent;

    /// <summary>
    /// The actual Pfb to spawn in.
    /// </summary>
    [SerializeField] private AssignmentPageItem assignmentPrefab;

    /// <summary>
    /// Prefab cloned once per lesson plan item under assignmentItemPrefabParent.
    /// </summary>
    [SerializeField] private AssignmentItemPageItem assignmentItemPrefab;

    /// <summary>
    /// Pages currently spawned; GenerateAssignmentUI destroys and refills it on every call.
    /// </summary>
    private readonly List<AssignmentPageItem> assignmentPageList = new();
    private readonly List<AssignmentItemPageItem> assignmentItemPageList = new();

    /// <summary>
    /// Stays null until the first selection, which is what lets GenerateAssignmentUI trigger an
    /// initial selection.
    /// </summary>
    private AssignmentPageItem currentAssignment;
    
    // Increment this every time we want to stop the current background task
    private int currentPopulationVersion = 0;

    public void ShowButton(bool val)
    {
        if (assignmentButton)
            assignmentButton.SetActive(val);
    }

    /// <summary>
    /// Returns the live list rather than a copy, so callers see items as each batch adds them.
    /// </summary>
    public List<AssignmentItemPageItem> PageItemList => assignmentItemPageList;

    /// <summary>
    /// Because of the frame waits, the page list can be partly built while other code runs; with a
    /// batch size of 10, 25 assignments wait after the 10th and the 20th instance.
    /// </summary>
    public async Task GenerateAssignmentUI()
    {
        int batchSize = 10;
        int batchCount = 0;
        int skippedAssignments = 0;
        
        // Clear out all pages every time the buttons are clicked (probably inefficient.)
        if (assignmentPageList.Count > 0)
        {
            foreach (var assignment in assignmentPageList)
            {
                Destroy(assignment.gameObject);
                
                // The pre-increment counts this page first, so the wait comes after every tenth
                // destroy.
                if (++batchCount % batchSize == 0)
                {
                    await Awaitable.NextFrameAsync();
                }
            }

            // Cleared only after the loop, since removing entries inside the foreach would
            // invalidate the enumerator.
            assignmentPageList.Clear();
        }

        // Returns after clearing, so old pages are gone even without a parent, and the button's
        // visibility is left as it was.
        if (!assignmentPrefabParent)
        {
            return;
        }
        
        batchCount = 0;

        foreach (NexusAssignmentManager.NexusAssignment assignment in NexusAssignmentManager.Instance.Assignments)
        {
            // Assignments with no resource get no page and are counted so the button check below
            // leaves them out.
            if (assignment.Resource == NexusAssignmentManager.NexusAssignment.ResourceType.None)
            {
                skippedAssignments++;
                continue;
            }

            AssignmentPageItem assignmentItem = Instantiate(assignmentPrefab, assignmentPrefabParent);

            assignmentItem.SetAssignment(assignment);
            assignmentPageList.Add(assignmentItem);
            assignmentItem.gameObject.SetActive(true);
            
            if (++batchCount % batchSize == 0)
            {
                await Awaitable.NextFrameAsync();
            }
        }

        // With 5 assignments and 2 skipped the count is 3 and the button shows; if all are skipped
        // it is 0 and the button hides.
        ShowButton(NexusAssignmentManager.Instance.Assignments.Count - skippedAssignments > 0);

        // Invoking the first page's button click performs the selection only when nothing has been
        // chosen yet.
        if (currentAssignment == null && assignmentPageList.Count > 0)
        {
            assignmentPageList.FirstOrDefault().GetButton.onClick.Invoke();
        }
    }

    public void RefreshAssignmentPage()
    {
        foreach(AssignmentPageItem assignmentPage in assignmentPageList)
        {
            // Each page redraws and is told whether it is the current selection.
            assignmentPage.RefreshAssignmentUI(assignmentPage == currentAssignment);
        }
    }

    /// <summary>
    /// Deselects the previous page before storing the new one and starting a fresh item population;
    /// any earlier population stops at its next version check.
    /// </summary>
    public void SelectAssignment(AssignmentPageItem assignment)
    {
        if (currentAssignment != null)
        {
            currentAssignment.Deselect();
        }

        currentAssignment = assignment;
        
        PopulateItems(assignment.Assignment);
    }

    private void PopulateItems(NexusAssignmentManager.NexusAssignment assignment)
    {
        StartNewMenuPopulation(PopulateItemsInternal, assignment);
    }
    
    /// <summary>
    /// As an async void method it runs fire-and-forget and callers can't await it, so this
    /// try/catch is the only place the cancellation from PopulateItemsInternal is absorbed.
    /// </summary>
    private async void StartNewMenuPopulation(Func<int, NexusAssignmentManager.NexusAssignment, Task> populateMethod, NexusAssignmentManager.NexusAssignment assignment)
    {
        // New menu version to stop internal task if it's currently running
        int myVersion = Interlocked.Increment(ref currentPopulationVersion);

        try
        {
            int batchSize = 10;
            int batchCount = 0;
            
            if (assignmentItemPageList.Count > 0)
            {
                // Copies and clears first, so the live list is already empty while the destroys
                // spread over frames, and a newer population can't change the collection being
                // looped over.
                var itemsToClear = new List<AssignmentItemPageItem>(assignmentItemPageList);
                assignmentItemPageList.Clear();

                foreach (var item in itemsToClear)
                {
                    Destroy(item.gameObject);
                    batchCount++;
                
                    if (batchCount % batchSize == 0)
                    {
                        await Awaitable.NextFrameAsync();
                    }
                }
            }

            if (!assignmentItemPrefabParent)
            {
                return;
            }
            
            // The delegate receives the captured version so it can detect that it has been
            // superseded.
            await populateMethod.Invoke(myVersion, assignment);
        }
        catch (OperationCanceledException)
        {
            // Superseded by a newer population
        }
    }


    /// <summary>
    /// Checks the version before each item and again after each frame wait, because another
    /// selection can run during the wait; with a batch of 20, a 45-item plan waits after items 20
    /// and 40. A null lessonPlan adds nothing.
    /// </summary>
    private async Task PopulateItemsInternal(int version, NexusAssignmentManager.NexusAssignment assignment)
    {
        int batchSize = 20;
        int batchCount = 0;
        
        // Lesson plan modules only
        if (assignment.lessonPlan != null)
        {
            foreach (var item in assignment.lessonPlan.items)
            {
                if (version != currentPopulationVersion)
                {
                    // Stop this task
                    throw new OperationCanceledException();
                }

                var itemPage = Instantiate(assignmentItemPrefab, assignmentItemPrefabParent);

                itemPage.FillItem(item);
                assignmentItemPageList.Add(itemPage);
                itemPage.gameObject.SetActive(true);

                batchCount++;
                if (batchCount % batchSize == 0)
                {
                    await Awaitable.NextFrameAsync();
                    if (version != currentPopulationVersion)
                    {
                        // Stop this task
                        throw new OperationCanceledException();
                    }
                }
            }
        }
    }

    

}
